/*
 * Serves POST endpoints that look up taxpayer data. svmc checks a SHA-256 verification code
 * against the queried CUIT before it asks ConsultaConstanciaDA for vouchers. getDatos and
 * getDatosADV fetch a plain-text record from an HTTP service and copy selected lines of it into an
 * RtaConsultaConstancia. Dummy calls KitMaria.getCaratula with fixed arguments and returns either
 * the result or its message. The class has no fields, so each action reads only its model and the
 * current Request, and CalcularHash, ObtenerClaveDia, CampoMensajeLog and ConvertToJSON act as
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Results;
using System.Web.Mvc;
using Privenex.AutomatizadorMaria.Logica;
using Privenex.AutomatizadorMaria.Modelo;
using Privenex.MyMaria.KitSock;
using Privenex.Util.Log;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    using System;
    using System.IO;
    using System.Net;
    using Newtonsoft.Json.Linq;
    
    public class ConsultaConstaciaController : ApiController
    {
        /// <summary>
        /// Calls getCaratula with fixed arguments. When Exito is true it returns the whole
        /// RespuestaCaratula; otherwise it still answers 200 with a text message that appends Msg
        /// to a fixed prefix, so callers must read the body to tell success from failure.
        /// </summary>
        [System.Web.Http.HttpPost]
        [ResponseType(typeof(List<RespuestaCaratula>))]
        public HttpResponseMessage Dummy()
        {
            HttpRequestMessage req = base.Request;
            MyLog.getLog().Info("Dummy // [UserAgent]:(" + req.Headers.UserAgent + ")");


            KitMaria kit = new KitMaria();

            RespuestaCaratula rtaCaratula = kit.getCaratula("22777SIMI001202N", "777", "20000000002");
            string despacho = rtaCaratula.Caratula.Despacho;

            if (rtaCaratula.Exito)
            {
                return Request.CreateResponse<RespuestaCaratula>(HttpStatusCode.OK, rtaCaratula);
            }
            else
            {
                return Request.CreateResponse<string>(HttpStatusCode.OK, "Exitoso Login" + rtaCaratula.Msg);
            }

        }

       

        /// <summary>
        /// Builds a log line of the form path - [user] - detail, taking the user as the second
        /// colon-separated piece of the Authorization header parameter. For a parameter "x:ana" and
        /// path /api/a it yields "/api/a - [ana] - detail". It needs an Authorization header whose
        /// parameter holds at least one colon, or the partes[1] index throws.
        /// </summary>
        private string CampoMensajeLog(HttpRequestMessage rs, string Detalle)
        {
            string resultado = string.Empty;
            string uri = rs.RequestUri.LocalPath;
            string parametro = rs.Headers.Authorization.Parameter;
            string[] partes = parametro.Split(':');
            string usuario = partes[1];
            resultado = uri + " - [" + usuario + "] - " + Detalle;

            return resultado;
        }

        /// <summary>
        /// Returns the SHA-256 digest of the UTF-8 bytes of input as 64 lowercase hex characters,
        /// two per byte through the x2 format. svmc compares this string with case-sensitive
        /// equality, so an uppercase code does not match.
        /// </summary>
        public static string CalcularHash(string input)
        {
            using (System.Security.Cryptography.SHA256 sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
                byte[] hash = sha256.ComputeHash(bytes);

                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    builder.Append(hash[i].ToString("x2"));
                }

                return builder.ToString();
            }
        }

        /// <summary>
        /// Returns the first two letters of the English DayOfWeek enum name for today's local date;
        /// for example Monday gives Mo and Thursday gives Th.
        /// </summary>
        private string ObtenerClaveDia()
        {
            string resultado = DateTime.Today.DayOfWeek.ToString().Substring(0, 2);

            return resultado;
        }

        /// <summary>
        /// Validates the model, then requires CodigoVerificador to equal
        /// CalcularHash(CuitConsulta), and only after both checks queries SVMC vouchers for the
        /// CUIT. Each rejection is logged and answered with 400.
        /// </summary>
        [System.Web.Http.HttpPost]
        [CustomAuthenticationFilter]
        public HttpResponseMessage svmc(ParamConsultaSVMC model)
        {
          


            if (!ModelState.IsValid)
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            // The code is hashed from the CUIT text exactly as sent, so a CUIT written with dashes
            // or spaces hashes differently from its bare digits.
            if (string.IsNullOrEmpty(model.CodigoVerificador) || model.CodigoVerificador != CalcularHash(model.CuitConsulta))
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos Clave DY"));
                return Request.CreateResponse(HttpStatusCode.BadRequest, "CodigoVerificador No Valido");
                
            }


            // A CUIT that does not parse as a long, for example one with letters, dashes or too
            // many digits, becomes 0, and the lookup still runs with that value.
            long cuit = 0;
            if (! long.TryParse(model.CuitConsulta ,out cuit)){
                cuit = 0;
            }

            List<AfipScrapComprobante> comprobantes = ConsultaConstanciaDA.ObtenerInformacionSVMC(cuit);
            // A null list is answered with 200 and a text message rather than an empty array, so
            // the body type differs between the two outcomes.
            if (comprobantes == null)
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin registros "));
                return Request.CreateResponse(HttpStatusCode.OK, "Sin datos de registros ");
            }
            
            return Request.CreateResponse(HttpStatusCode.OK, comprobantes);
        }

        /// <summary>
        /// Fetches the person's record with a GET to a fixed service URL, splits the body into
        /// trimmed lines and copies selected lines into RtaConsultaConstancia. Each line is copied
        /// whole, key included, and a key with no matching line leaves its property null.
        /// </summary>
        [System.Web.Http.HttpPost]
        [ResponseType(typeof(RtaConsultaConstancia))]
        [CustomAuthenticationFilter]
        public HttpResponseMessage getDatos(ParamConsultaConstancia model)
        {
            string idpersonaAconsultar = model.idPersona;
            
            // idPersona is percent-escaped, so characters such as & or = stay inside the value and
            // cannot add query parameters. A null idPersona is sent as an empty value.
            string url = "http://padron-interno.example:30080/api/Values?Idpersona=" + Uri.EscapeDataString(idpersonaAconsultar ?? "") + "&CuitCertificado=20000000001&DatosCompletos=1";

            
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Accept = "application/json";


            // GetResponse is synchronous and throws WebException for non-success status codes.
            // Nothing here catches it, so such an error leaves the action as an exception instead
            // of a 400 response.
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            string response;
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                response = streamReader.ReadToEnd();
            }

            // The separator is the four literal characters backslash, r, backslash, n, not a real
            // line break, so the body is expected to carry escaped line endings as text. Empty
            // pieces are dropped and each piece is trimmed.
            List<string> listaRespuesta = response.Split(new[] { "\\r\\n" }, StringSplitOptions.RemoveEmptyEntries)
                                                    .Select(x => x.Trim())
                                                    .ToList();

            // Find returns the first line that contains the key text anywhere in it, or null if no
            // line does. The stored value is the whole line, for example "apellido: X" rather than
            // X.
            var apellido = listaRespuesta.Find((string s) => { return s.Contains("apellido:"); });
            var caracterizacion = listaRespuesta.Find((string s) => { return s.Contains("caracterizacion:"); });
            var codPostal = listaRespuesta.Find((string s) => { return s.Contains("codPostal:"); });
            var datoAdicional = listaRespuesta.Find((string s) => { return s.Contains("datoAdicional:"); });
            var direccion = listaRespuesta.Find((string s) => { return s.Contains("direccion:"); });
            var idProvincia = listaRespuesta.Find((string s) => { return s.Contains("idProvincia:"); });
            var localidad = listaRespuesta.Find((string s) => { return s.Contains("localidad:"); });
            var descripcionProvincia = listaRespuesta.Find((string s) => { return s.Contains("descripcionProvincia:"); });
            var tipoDomicilio = listaRespuesta.Find((string s) => { return s.Contains("tipoDomicilio:"); });
            var estadoClave = listaRespuesta.Find((string s) => { return s.Contains("estadoClave:"); });
            var idPersonaRta = listaRespuesta.Find((string s) => { return s.Contains("idPersona:"); });
            var nombre = listaRespuesta.Find((string s) => { return s.Contains("nombre:"); });
            var razonSocial = listaRespuesta.Find((string s) => { return s.Contains("razonSocial:"); });
            var tipoClave = listaRespuesta.Find((string s) => { return s.Contains("tipoClave:"); });
            // Tax lines are matched exactly, so after trimming a line must read "idImpuesto: 30"
            // with one space and nothing after it.
            var impuestoIVA = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 30"); });
            var impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 20"); });
            // Monotributo is looked up in the order 20, then 21, then 22, and the first code found
            // is kept, so a record with both 21 and 22 reports 21.
            if (impuestoMONOTRIBUTO == null)
            {
                impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 21"); });
            }
            if (impuestoMONOTRIBUTO == null)
            {
                impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 22"); });
            }
            var impuestoIVAEXENTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 32"); });

            // Each property receives the raw line found above; IdPersonaRta, for instance, holds
            // the first line containing idPersona:.
            RtaConsultaConstancia ret = new RtaConsultaConstancia()
            {
                IdPersonaRta = idPersonaRta,
                Apellido = apellido,
                Caracterizacion = caracterizacion,
                CodPostal = codPostal,
                DatoAdicional = datoAdicional,
                Direccion = direccion,
                IdProvincia = idProvincia,
                Localidad = localidad,
                DescripcionProvincia = descripcionProvincia,
                TipoDomicilio = tipoDomicilio,
                EstadoClave = estadoClave,
                RazonSocial = razonSocial,
                TipoClave = tipoClave,
                ImpuestoIVA = impuestoIVA,
                ImpuestoIVAEXENTO = impuestoIVAEXENTO,
                ImpuestoMONOTRIBUTO = impuestoMONOTRIBUTO,
                Nombres = nombre


            };

            return Request.CreateResponse(HttpStatusCode.OK, ret);
        }



        /// <summary>
        /// Runs the same lookup and field extraction as getDatos, but it first turns the escaped
        /// line endings into semicolons and then splits on semicolons. A semicolon inside any value
        /// therefore also splits that value into separate pieces.
        /// </summary>
        [System.Web.Http.HttpPost]
        [ResponseType(typeof(RtaConsultaConstancia))]
        [CustomAuthenticationFilter]
        public HttpResponseMessage getDatosADV(ParamConsultaConstancia model)
        {
            string idpersonaAconsultar = model.idPersona;

            string url = "http://padron-interno.example:30080/api/Values?Idpersona=" + Uri.EscapeDataString(idpersonaAconsultar ?? "") + "&CuitCertificado=20000000001&DatosCompletos=1";


            var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "application/json";
            httpWebRequest.Method = "GET";
            httpWebRequest.Accept = "application/json";


            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();

            string response;
            using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                response = streamReader.ReadToEnd();
            }

            response = response.Replace("\\r\\n", ";");

            ConvertToJSON(response);


            List<string> listaRespuesta = response.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries)
                                                    .Select(x => x.Trim())
                                                    .ToList();

            var apellido = listaRespuesta.Find((string s) => { return s.Contains("apellido:"); });
            var caracterizacion = listaRespuesta.Find((string s) => { return s.Contains("caracterizacion:"); });
            var codPostal = listaRespuesta.Find((string s) => { return s.Contains("codPostal:"); });
            var datoAdicional = listaRespuesta.Find((string s) => { return s.Contains("datoAdicional:"); });
            var direccion = listaRespuesta.Find((string s) => { return s.Contains("direccion:"); });
            var idProvincia = listaRespuesta.Find((string s) => { return s.Contains("idProvincia:"); });
            var localidad = listaRespuesta.Find((string s) => { return s.Contains("localidad:"); });
            var descripcionProvincia = listaRespuesta.Find((string s) => { return s.Contains("descripcionProvincia:"); });
            var tipoDomicilio = listaRespuesta.Find((string s) => { return s.Contains("tipoDomicilio:"); });
            var estadoClave = listaRespuesta.Find((string s) => { return s.Contains("estadoClave:"); });
            var idPersonaRta = listaRespuesta.Find((string s) => { return s.Contains("idPersona:"); });
            var nombre = listaRespuesta.Find((string s) => { return s.Contains("nombre:"); });
            var razonSocial = listaRespuesta.Find((string s) => { return s.Contains("razonSocial:"); });
            var tipoClave = listaRespuesta.Find((string s) => { return s.Contains("tipoClave:"); });
            var impuestoIVA = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 30"); });
            var impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 20"); });
            if (impuestoMONOTRIBUTO == null)
            {
                impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 21"); });
            }
            if (impuestoMONOTRIBUTO == null)
            {
                impuestoMONOTRIBUTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 22"); });
            }
            // Exempt VAT is matched on code 32 alone, with no fallback codes as monotributo has.
            var impuestoIVAEXENTO = listaRespuesta.Find((string s) => { return s.Equals("idImpuesto: 32"); });

            RtaConsultaConstancia ret = new RtaConsultaConstancia()
            {
                IdPersonaRta = idPersonaRta,
                Apellido = apellido,
                Caracterizacion = caracterizacion,
                CodPostal = codPostal,
                DatoAdicional = datoAdicional,
                Direccion = direccion,
                IdProvincia = idProvincia,
                Localidad = localidad,
                DescripcionProvincia = descripcionProvincia,
                TipoDomicilio = tipoDomicilio,
                EstadoClave = estadoClave,
                RazonSocial = razonSocial,
                TipoClave = tipoClave,
                ImpuestoIVA = impuestoIVA,
                ImpuestoIVAEXENTO = impuestoIVAEXENTO,
                ImpuestoMONOTRIBUTO = impuestoMONOTRIBUTO,
                Nombres = nombre


            };

            return Request.CreateResponse(HttpStatusCode.OK, ret);



        }

        /// <summary>
        /// Turns indented key: value lines into a nested JObject and returns it as indented JSON
        /// text. The stack holds the open objects with the root at the bottom, and each line's
        /// indentation decides how many of them are closed before its property is added.
        /// </summary>
        private static string ConvertToJSON(string inputText)
        {
            string[] lines = inputText.Split('\n');
            JObject json = new JObject();

            System.Collections.Generic.Stack<JObject> stack = new System.Collections.Generic.Stack<JObject>();
            stack.Push(json);

            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    // Leading whitespace characters, tabs included, are counted and later compared
                    // against the stack size to set the line's depth.
                    int spaces = line.TakeWhile(char.IsWhiteSpace).Count();
                    // Splitting on every colon keeps only the text between the first and second
                    // colon as the value, so "hora: 10:30" gives the value "10". A line without a
                    // colon gets a null value.
                    var parts = line.Trim().Split(':');
                    var key = parts[0].Trim();
                    var value = parts.Length > 1 ? parts[1].Trim() : null;

                    var property = new JProperty(key, value);

                    // Pops until stack.Count - 1 is no more than spaces. Trace: after "a: {" at 0
                    // spaces the stack holds 2 objects; "  b: x" at 2 spaces pops nothing and
                    // lands in the new object; "c: y" at 0 spaces pops once and lands in the root.
                    // Any indent of one or more spaces counts the same at depth one.
                    for (int i = stack.Count - 1; i > spaces; i--)
                    {
                        stack.Pop();
                    }
                    // JObject.Add throws if the target object already has a property with the same
                    // key, so a duplicate key at one level stops the conversion.
                    stack.Peek().Add(property);

                    // A value of exactly { pushes a new JObject. That object receives the
                    // properties of the following lines until a less indented line pops it.
                    if (value == "{")
                    {
                        var newObj = new JObject();
                        stack.Push(newObj);
                    }
                }
            }

            string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.Indented);
            return jsonString;

        }


    }
}
