/*
 * Wraps a KitSockManager socket client with one public method per customs query or submission,
 * turning each reply buffer into typed response objects. Most methods build a fresh KitSockManager
 * for the given aduana, send one request, test field (0,0) of the returned SrvBuf for "OK", and
 * then read fixed line and field positions into DTOs. The two loginMaria overloads open the
 * session: they check or start an AfipSessionManager login, build a TokenKitLogin from the
 * session's kit token plus a license token, and log in over the socket. Some calls chain:
 * getDeclaracionOficializada runs getCaratula and then getDeclaracionesOficializadas, and the
 * two-argument avisoDeCargaEnviar feeds avisoDeCargaConsulta data into the single-argument
 * overload. Apart from Version, every public method catches exceptions and returns a failed
 * response carrying ex.Message.
 */
using System;
using System.Linq;
using System.Reflection;
using Privenex.Util.Log;
using KITSOCK32;

namespace Privenex.MyMaria.KitSock
{
    /// <summary>
    /// Holds no fields, so calls share no state through the instance; each method builds its own
    /// KitSockManager, helper objects and response.
    /// </summary>
    public class KitMaria
    {
        /// <summary>
        /// Reads the version of the assembly that contains this class through reflection and
        /// formats it with Version.ToString, giving a dotted form such as 1.4.0.0.
        /// </summary>
        public static string Version()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Sirve para logearse en Maria con el TOKEN kit obtenido al ingresar al session Manager.
        /// en teoria este metodo lo debe llamar despues de acceder al Session manager.
        /// </summary>
        /// <param name="cuitLogin">cuit login</param>
        /// <param name="clave">clave de despachante</param>
        /// <param name="token">Esta token lo obtiene del session manager ingresando todos los datos en un registros con los datos: Cuil , Cuit , Tage , TipoTarjeta.</param>
        /// <param name="cuitDespa">cuit de despachante</param>
        /// <param name="aduana">Aduana que debe setear del objeto.</param>
        /// <returns></returns>
        public RespuestaKitSock loginMaria(string cuitLogin, string clave, string token, string cuitDespa, string aduana)
        {
            // Session path: ask the session manager about cuitLogin, log in only when the reply
            // calls for it, then turn the kit registration into a TokenKit, add a license token
            // and hand the result to the socket login. Failures before the socket call return
            // RespuestaKitSock with false and a message, an exception returns false with
            // ex.Message, and a missing license token returns null, so callers have to test for
            // null as well as Estado.
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI loginMaria");
                KitSockManager kitSocket = new KitSockManager(aduana);
                AfipSessionManager afip = new AfipSessionManager();
                LoginMariaAfip login = new LoginMariaAfip();
                KitRegistroLogin kitRegistro = null;
                AfipSessionStatus ssStatus = null;
                AfipSessionInfo info = afip.getSessionInfo(cuitLogin);
                // A non-200 status on the session lookup triggers the two-argument login, whose
                // return value is not looked at; execution goes on to the registration lookup
                // either way.
                if (info.statusCode != 200)
                {
                    afip.afipSessionManagerLogin(cuitLogin, clave);
                }
                else
                {
                    // Status 200 with a null responseObject is the only branch that sends the
                    // token parameter; status 200 with a non-null responseObject skips login and
                    // goes straight to the registration lookup.
                    if (info.responseObject == null)
                    {
                        ssStatus = afip.afipSessionManagerLogin(cuitLogin, clave, token);
                        if (ssStatus != null)
                        {
                            if (ssStatus.statusCode != 200)
                            {
                                // Only a null responseObject and codes 250 and 4 abort here; any
                                // other non-200 code, and a null ssStatus, fall through to the
                                // registration lookup.
                                if (ssStatus.responseObject == null)
                                {
                                    System.Console.WriteLine("Error");
                                    return new RespuestaKitSock(false, "Error no controlados, el objeto responseObject null. ");
                                }
                                else if (ssStatus.responseObject.code == 250)
                                {
                                    System.Console.WriteLine("Error");
                                    return new RespuestaKitSock(false, ssStatus.responseObject.message);
                                }
                                else if (ssStatus.responseObject.code == 4)
                                {
                                    System.Console.WriteLine("Error");
                                    return new RespuestaKitSock(false, ssStatus.responseObject.message);
                                }
                            }
                            else
                            {
                                // The null-conditional lets a status-200 reply without
                                // responseObject log just the suffix instead of throwing.
                                MyLog.getLog("PrivenexMyMariaKitSock").Debug(ssStatus.responseObject?.message + " login existo");
                            }
                        }
                    }
                }
                // The registration is looked up by both the login CUIT and the despachante CUIT,
                // and getTokenKit turns it into the Cuil, Cuit, TimeStamp, Tage and TipoTarjeta
                // values copied below.
                kitRegistro = login.getKitMariaRegistro(cuitLogin, cuitDespa);
                TokenKit token_kit = login.getTokenKit(kitRegistro);


                // The license token is built from the static application license, the despachante
                // CUIT and the aduana; a null result is what leads to the null return in the else
                // branch.
                var token_privenex = LicenciaProveedor.generarTokenPrivenex(AppMaria.Licencia, cuitDespa, aduana);
                if (token_privenex != null)
                {
                    // Blocks the calling thread for two seconds between building the license token
                    // and the socket login, so every path that reaches the socket takes at least
                    // that long.
                    System.Threading.Thread.Sleep(2000);
                    // TokenKitLogin carries the five kit-token fields plus the license token and
                    // the aduana, so the socket login receives identity and licensing data in one
                    // object.
                    TokenKitLogin temp = new TokenKitLogin();
                    temp.Cuil = token_kit.Cuil;
                    temp.Cuit = token_kit.Cuit;
                    temp.TimeStamp = token_kit.TimeStamp;
                    temp.Tage = token_kit.Tage;
                    temp.TipoTarjeta = token_kit.TipoTarjeta;
                    temp.TokenPrivenex = token_privenex;
                    temp.Aduana = aduana;

                    // The socket result is returned unchanged; Estado only chooses which text is
                    // written to the debug log.
                    var result = kitSocket.loginMaria(temp);
                    if (result.Estado)
                        MyLog.getLog("PrivenexMyMariaKitSock").Debug(result.Msg + " login existo");
                    else
                        MyLog.getLog("PrivenexMyMariaKitSock").Debug(result.Msg);
                    return result;
                }
                else
                {
                    MyLog.getLog("PrivenexMyMariaKitSock").Debug("Error validando licencia en privenex 2000.             ");
                    // Null, not a failed RespuestaKitSock, is how a license failure reaches
                    // callers.
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null session info or token being dereferenced, becomes
                // a failed response with ex.Message, while the full exception text goes to the
                // debug log.
                MyLog.getLog("PrivenexMyMariaKitSock").Debug(ex.ToString());
                return new RespuestaKitSock(false, ex.Message);
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN loginMaria");
            }
        }

        /// <summary>
        /// Sirve para logearse en Maria sin el TOKEN kit obtenido al ingresar al session Manager.
        /// Esto hacer el desrrollo intenlo de guardar el token en la bd y retorna los datos sesion para
        /// buscar los datos mediante el metodo overload.
        /// </summary>
        /// <param name="cuitLogin">cuit login</param>
        /// <param name="clave">clave de despachante</param>
        /// <param name="cuitDespa">cuit de despachante</param>
        /// <param name="aduana">Aduana que debe setear del objeto.</param>
        /// <returns></returns>
        public RespuestaKitSock loginMaria(string cuitLogin, string clave, string cuitDespa, string aduana)
        {
            // Same sequence as the token overload, except that the session login never sends a
            // token and a null registration becomes a 404-prefixed failure before getTokenKit is
            // reached; a missing license token still returns null.
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI loginMaria");
                KitSockManager kitSocket = new KitSockManager(aduana);
                AfipSessionManager afip = new AfipSessionManager();
                LoginMariaAfip login = new LoginMariaAfip();
                KitRegistroLogin kitRegistro = null;
                AfipSessionStatus ssStatus = null;
                AfipSessionInfo info = afip.getSessionInfo(cuitLogin);
                if (info.statusCode != 200)
                {
                    // Here too a non-200 lookup leads to a login whose outcome is not checked
                    // before continuing.
                    afip.afipSessionManagerLogin(cuitLogin, clave);
                }
                else
                {
                    if (info.responseObject == null)
                    {
                        ssStatus = afip.afipSessionManagerLogin(cuitLogin, clave);
                        if (ssStatus != null)
                        {
                            if (ssStatus.statusCode != 200)
                            {
                                if (ssStatus.responseObject == null)
                                {
                                    System.Console.WriteLine("Error");
                                    return new RespuestaKitSock(false, "Error no controlados, el objeto responseObject null. ");
                                }
                                // Codes 250 and 4 are written to the debug log and returned with
                                // the server message; other non-200 codes continue to the
                                // registration lookup.
                                if (ssStatus.responseObject.code == 250)
                                {
                                    MyLog.getLog("PrivenexMyMariaKitSock").Debug(ssStatus.responseObject.message + " login existo");
                                    return new RespuestaKitSock(false, ssStatus.responseObject.message);
                                }
                                else if (ssStatus.responseObject.code == 4)
                                {
                                    MyLog.getLog("PrivenexMyMariaKitSock").Debug(ssStatus.responseObject.message + " login existo");
                                    return new RespuestaKitSock(false, ssStatus.responseObject.message);
                                }
                            }
                            else
                            {
                                // responseObject is read without a null-conditional here, so a 200
                                // status with no responseObject throws and comes back through the
                                // catch as ex.Message.
                                MyLog.getLog("PrivenexMyMariaKitSock").Debug(ssStatus.responseObject.message + " login existo");
                            }
                        }
                    }
                }
                kitRegistro = login.getKitMariaRegistro(cuitLogin, cuitDespa);
                // A null registration stops here with the fixed 404 message, both logged and
                // returned, instead of reaching getTokenKit.
                if (kitRegistro == null)
                {
                    string mensaje = "404 - Error de acceso al Session manager.";
                    MyLog.getLog("PrivenexMyMariaKitSock").Debug(mensaje + "");
                    return new RespuestaKitSock(false, mensaje);
                }
                TokenKit token_kit = login.getTokenKit(kitRegistro);

                var token_privenex = LicenciaProveedor.generarTokenPrivenex(AppMaria.Licencia, cuitDespa, aduana);
                if (token_privenex != null)
                {
                    System.Threading.Thread.Sleep(2000);
                    TokenKitLogin temp = new TokenKitLogin();
                    temp.Cuil = token_kit.Cuil;
                    temp.Cuit = token_kit.Cuit;
                    temp.TimeStamp = token_kit.TimeStamp;
                    temp.Tage = token_kit.Tage;
                    temp.TipoTarjeta = token_kit.TipoTarjeta;
                    temp.TokenPrivenex = token_privenex;
                    temp.Aduana = aduana;

                    // Estado does not change what is returned; both branches only log Msg.
                    var result = kitSocket.loginMaria(temp);
                    if (result.Estado)
                        MyLog.getLog("PrivenexMyMariaKitSock").Debug(result.Msg + "");
                    else
                        MyLog.getLog("PrivenexMyMariaKitSock").Debug(result.Msg);
                    return result;
                }
                else
                {
                    MyLog.getLog("PrivenexMyMariaKitSock").Debug("Error validando licencia en privenex 2000.             ");
                    return null;
                }
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug(ex.ToString());
                return new RespuestaKitSock(false, ex.Message);
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN loginMaria");
            }
        }

        /// <summary>
        /// Consulta generica de las operaciones oficializadas.
        /// </summary>
        /// <param name="despacho">numero de despacho</param>
        /// <param name="aduana">aduana en la que estoy operando</param>
        /// <param name="cuitdespa">cuit del despachante</param>
        /// <returns></returns>
        public RespuestaDespachoOficializado getDeclaracionOficializada(string despacho, string aduana, string cuitdespa)
        {
            // Created before the try so the catch fills this same object instead of building a new
            // one.
            RespuestaDespachoOficializado result = new RespuestaDespachoOficializado();
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getDeclaracionOficializada");

                // The caratula supplies every search value: its FechaOficializacion is passed as
                // both the from and the to date, so the list search covers only the official date,
                // and its despachante CUIT, aduana and importer CUIT narrow it further.
                var respuestaCaratula = getCaratula(despacho, aduana, cuitdespa);
                if (respuestaCaratula.Exito)
                {
                    var despachosObj = getDeclaracionesOficializadas(respuestaCaratula.Caratula.FechaOficializacion,
                        respuestaCaratula.Caratula.FechaOficializacion,
                        respuestaCaratula.Caratula.CuitDepachante,
                        respuestaCaratula.Caratula.Aduana,
                        respuestaCaratula.Caratula.CuitImpoExpo);
                    // Success of the list call is read from despachosObj.Result.Exito, while its
                    // error code and message come from CodError and Msg.
                    if (despachosObj.Result.Exito)
                    {
                        System.Collections.Generic.IEnumerable<DespachosOficializados> oficializados = despachosObj.ListDespachosOficializados;
                        // String.Equals is an ordinal, case-sensitive comparison against the
                        // despacho argument, so any difference in spacing or letter case prevents
                        // a match.
                        oficializados = oficializados.Where(d => d.Despacho.Equals(despacho)); // --> filtro por:  despacho
                        // Only exactly one match counts as success; zero or several matches skip
                        // setResultado entirely and the object is returned as constructed at the
                        // bottom.
                        if (oficializados.Count() == 1)
                        {
                            result.setResultado(true, "OK");
                            result.DespachoOficializado = oficializados.First();
                            return result;
                        }
                    }
                    else
                    {
                        // Errors from either step are passed through with that step's own code and
                        // message.
                        result.setResultado(false, despachosObj.CodError, despachosObj.Msg);
                    }
                }
                else
                {
                    result.setResultado(false, respuestaCaratula.CodError, respuestaCaratula.Msg);
                }
               
                return result;
            }
            catch (Exception ex)
            {
                result.setResultado(false, "ERROR", ex.Message);
                return result;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getDeclaracionOficializada");
            }
        }

        public RespuestaDespachosOficializados getDeclaracionesOficializadas(string fechaDesde, string fechaHasta, string cuitDespa, string aduana, string cuitImpo)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getDeclaracionesOficializadas");
                RespuestaDespachosOficializados respuesta = new RespuestaDespachosOficializados();
                KitSockManager kitSocket = new KitSockManager(aduana);
                // Requests the oficializadas list for the date range, despachante, aduana and
                // importer, each forwarded as given.
                KITSOCK32.SrvBuf respuestaKit = kitSocket.consultaDeclaracionesOficializadas(fechaDesde, fechaHasta, cuitDespa, aduana, cuitImpo);

                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    respuesta.setResultado(true, "OK", "OK");

                    respuesta.ListDespachosOficializados = new System.Collections.Generic.List<DespachosOficializados>();
                    for (short i = 1; i < respuestaKit.MaxLine; i++)// lineas
                    {

                        // Lines whose indexer value is not above 1 are skipped, so the list can be
                        // shorter than MaxLine minus 1; kept lines map fields 0 to 8 in order.
                        if (respuestaKit[i] > 1)
                        {
                            DespachosOficializados despacho = new DespachosOficializados
                            {
                                Despacho = respuestaKit.GetField(i, 0),
                                FechaOficializacion = respuestaKit.GetField(i, 1),
                                NombreImportador = respuestaKit.GetField(i, 2),
                                Estado = respuestaKit.GetField(i, 3),
                                Canal = respuestaKit.GetField(i, 4),
                                TotalAPagar = respuestaKit.GetField(i, 5),
                                TotalAGarantizar = respuestaKit.GetField(i, 6),
                                FechaAVC = respuestaKit.GetField(i, 7),
                                IdentificadorAVC = respuestaKit.GetField(i, 8),
                            };
                            respuesta.ListDespachosOficializados.Add(despacho);
                        }
                    }
                }
                else
                {
                    // A non-OK status returns the response as constructed, with no result and no
                    // list set by this method.
                    return respuesta;
                }

                return respuesta;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaDespachosOficializados response = new RespuestaDespachosOficializados();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getDeclaracionesOficializadas");
            }
        }

        /// <summary>
        /// Metodo sirve para saber si puedo enviar o actualizar un aviso de carga.  --> antes llamado avisoCarga
        /// Este forma parte de la consulta previa a el envio y/o actualizacion avisoDeCargaEnviarDatos.
        /// </summary>
        /// <param name="despacho"></param>
        /// <param name="aduana"></param>
        /// <returns></returns>
        public RespuestaConsultaAviso avisoDeCargaConsulta(string despacho, string aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI avisoDeCargaConsulta");
                // Validation runs before any socket is built, and a failure returns its own code
                // and message unchanged.
                RespuestaConsultaAviso response = new RespuestaConsultaAviso();
                var validacion = KitUtil.validarConsultaDatos(despacho, aduana);
                if (!validacion.Exito)
                {
                    response.setResultado(false, validacion.CodError, validacion.Msg);
                    return response;
                }
                var kitSocket = new KitSockManager(aduana);
                var respuestaKit = kitSocket.avisoDeCargaConsulta(despacho, aduana);

                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK");
                    var consultaAviso = new ConsultaAviso();
                    consultaAviso.CuitImportador = respuestaKit.GetField(2, 0);
                    consultaAviso.FechaOficializacion = respuestaKit.GetField(2, 1);
                    consultaAviso.DescripcionImportador = respuestaKit.GetField(2, 2);
                    consultaAviso.EstadoOperacion = respuestaKit.GetField(2, 3);
                    consultaAviso.CodigoDeposito = respuestaKit.GetField(2, 4);
                    consultaAviso.DescripcionDeposito = respuestaKit.GetField(2, 5);
                    consultaAviso.Codigo = respuestaKit.GetField(2, 6);
                    consultaAviso.Canal = respuestaKit.GetField(2, 7);
                    response.ConsultaAvisoDatos = consultaAviso;
                    return response;
                }
                else
                {
                    // A non-OK status returns only the ERROR code; no text from the buffer is
                    // copied into the response.
                    response.setResultado(false, "ERROR");
                    return response;
                }
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaAviso response = new RespuestaConsultaAviso();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI avisoDeCargaConsulta");
            }
        }

        public RespuestaCaratula getCaratula(string despacho, string aduana, string cuitdespa)
        {
            try { 
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getCaratula");

                RespuestaCaratula response = new RespuestaCaratula();
                KitSockManager kitSocket = new KitSockManager(aduana); // tuve que pasar el despacho, porque no usa la sesion.
                var theBuf = kitSocket.getRetC(despacho, cuitdespa);

                // Three outcomes: OK maps the record, ERR returns the text found in field (0,1),
                // and any other status becomes a fixed uncontrolled-error message.
                if (theBuf.GetField(0, 0) == "OK")  // la llamada fue ok ???
                {
                    // getDeclaracionOficializada relies on Aduana, CuitDepachante, CuitImpoExpo
                    // and FechaOficializacion from this mapping, so moving their field positions
                    // changes that search.
                    var caratula = new Caratulas();
                    caratula.Canal = theBuf.GetField(2, 23);
                    caratula.Aduana = theBuf.GetField(2, 12);
                    caratula.CuitDepachante = theBuf.GetField(2, 17);
                    caratula.CuitImpoExpo = theBuf.GetField(2, 35);
                    caratula.Despacho = theBuf.GetField(2, 0);
                    caratula.Estado = theBuf.GetField(2, 21);
                    caratula.FechaOficializacion = theBuf.GetField(2, 69);
                    caratula.NombreImpoExpo = theBuf.GetField(2, 35);
                    caratula.TipoOperacion = theBuf.GetField(2, 36);
                    response.Caratula = caratula;
                    response.setResultado(true, "OK");
                    return response;
                }
                else if (theBuf.GetField(0, 0) == "ERR")    // la llamad no fue ok ???
                {
                    response.setResultado(false, "ERROR", theBuf.GetField(0, 1));
                    return response;
                }

                response.setResultado(false, "ERROR", "Error no controlado.");
                return response;
            }
            catch (Exception ex)
            {
                // A new response is built here because the one in the try is out of scope; the
                // exception is logged at error level before being returned as the message.
                RespuestaCaratula response = new RespuestaCaratula();
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getCaratula");
            }

        }

        /// <summary>
        /// En este metodo te tenes que hacer una consulta de la operacion para saber si no hay algun error en destino
        /// Ci necesita alguno de estos datosCCIEOrigen, ZoF o Declarante te tenes que hacer una Consulta previa.
        /// en este overload pide la consulta para poder hacer el aviso, pero sin esos datos que tambien se usan.
        /// </summary>
        /// <param name="consultaAviso">Este parametro siempre va si queres hacer una consulta previa.</param>
        /// <param name="avisoDatos">Solo estos son los datos para poder enviar el aviso.</param>
        /// <returns></returns>
        public RespuestaAvisoDeCarga avisoDeCargaEnviar(ConsultaAviso consultaAviso, AvisoDatos avisoDatos)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI avisoDeCargaEnviar");
                // Only avisoDatos is validated; a failure returns a response whose Result is the
                // validation object itself and whose AvisoDeCargaDatos is null.
                var result = KitUtil.validarAvisoDatos(avisoDatos);
                if (!result.Exito)
                {
                    var temp = new RespuestaAvisoDeCarga();
                    temp.Result = result;
                    temp.AvisoDeCargaDatos = null;
                    return temp;
                }

                // The outgoing aviso merges two sources: canal, codigo, deposito and importer CUIT
                // come from consultaAviso, while aduana, despachante, despacho, address, date,
                // time, phone and observation come from avisoDatos; a null consultaAviso throws
                // and ends in the catch.
                var aviso = new AvisoDeCarga();
                aviso.Canal = consultaAviso.Canal;
                aviso.codigo = consultaAviso.Codigo;
                aviso.CodigoDeposito = consultaAviso.CodigoDeposito;
                aviso.CuitImportador = consultaAviso.CuitImportador;
                aviso.Aduana = avisoDatos.Aduana;
                aviso.CuitDespachante = avisoDatos.CuitDespachante;
                aviso.despacho = avisoDatos.Despacho;
                aviso.Calle = avisoDatos.Calle;
                aviso.FechaAviso = avisoDatos.FechaAviso;
                aviso.HoraAviso = avisoDatos.HoraAviso;
                aviso.Localidad = avisoDatos.Localidad;
                aviso.NroPuerta = avisoDatos.NroPuerta;
                aviso.Observacion = avisoDatos.Observacion;
                aviso.Telefono = avisoDatos.Telefono;
                MyLog.getLog("PrivenexMyMariaKitSock").Debug(aviso.ToString());
                
                // Delegates the socket call and reply mapping to the single-argument overload,
                // whose INI and FIN log entries nest inside this method's.
                return this.avisoDeCargaEnviar(aviso);
            }
            catch (Exception ex)
            {
                RespuestaAvisoDeCarga response = new RespuestaAvisoDeCarga();
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN avisoDeCargaEnviar");
            }
        }

        public RespuestaAvisoDeCarga avisoDeCargaEnviar(AvisoDeCarga aviso)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI avisoDeCargaEnviar");

                // aviso.Aduana selects the aduana the KitSockManager is built for, so the aviso
                // must carry it before sending.
                KitSockManager kitSocket = new KitSockManager(aviso.Aduana);
                KITSOCK32.SrvBuf respuestaKit = kitSocket.EnviarAvisoDescarga(aviso);
                RespuestaAvisoDeCarga response = new RespuestaAvisoDeCarga();
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    if (respuestaKit.GetField(0, 1) == "OK")
                    {
                        response.IdentificadorAVC = respuestaKit.GetField(1, 0);
                        response.setResultado(true, "OK", "OK");
                        response.AvisoDeCargaDatos = aviso;
                        return response;
                    }
                    else
                    {
                        response.AvisoDeCargaDatos = aviso;
                        // The rejection code in field (0,1) becomes CodError and getError turns it
                        // into the message: MALFECHA gives the 8021 text, NODDT the missing-values
                        // text, and any other code is repeated as the message.
                        response.setResultado(false, respuestaKit.GetField(0, 1), getError(respuestaKit.GetField(0, 1)));

                        return response;
                    }
                }
                else // error no controlado ???
                {
                    // Every path except an exception attaches the submitted aviso, so the response
                    // always shows what was sent.
                    response.AvisoDeCargaDatos = aviso;
                    response.setResultado(false, "ERROR", "Error no controlado");
                    return response;
                }

            }
            catch (Exception ex)
            {
                RespuestaAvisoDeCarga response = new RespuestaAvisoDeCarga();
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN avisoDeCargaEnviar");
            }
        }

        public RespuestaCancelacion getCancelacionSaldos(ConsultaCancelacion consulta)
        {
            // Created before the try so the catch fills this same instance; in this method the
            // exception itself is not written to the log, only the FIN entry is.
            RespuestaCancelacion response = new RespuestaCancelacion();
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getCancelacionSaldos");
                KitSockManager kitSocket = new KitSockManager(consulta.Aduana);
                var respuestaKit = kitSocket.getCancelacionSaldo(consulta.Despacho, consulta.NroItem, consulta.NroSubitem);
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    var cancelacion = new Cancelacion();
                    cancelacion.Destinacion = respuestaKit.GetField(1, 0);
                    cancelacion.Estado = respuestaKit.GetField(1, 1);
                    cancelacion.Campo2 = respuestaKit.GetField(1, 2);
                    cancelacion.FechaVencimiento = respuestaKit.GetField(1, 3);
                    cancelacion.NCM = respuestaKit.GetField(1, 4);
                    cancelacion.Declarado = respuestaKit.GetField(1, 5);
                    cancelacion.TieneSubItem = respuestaKit.GetField(1, 6);
                    cancelacion.DisponibleItem = respuestaKit.GetField(1, 7);
                    cancelacion.DisponibleSubItem = respuestaKit.GetField(1, 8);
                    cancelacion.CuitImportador = respuestaKit.GetField(1, 9);
                    cancelacion.FechaOficializado = respuestaKit.GetField(1, 10);
                    response.setResultado(true, "OK", "OK");
                    response.CancelacionDatos = cancelacion;

                    return response; // se fue todo bien y eso indica que la tabla esta completa
                }
                else if (respuestaKit.GetField(0, 0) == "ERR")
                {
                    // ERR carries the server's text in field (0,1); any other status falls to the
                    // fixed uncontrolled-error message below.
                    response.setResultado(false, "ERROR", respuestaKit.GetField(0, 1));
                    return response;
                }

                response.setResultado(false, "ERROR", "Error no controlado");
                return response;
            }
            catch (Exception ex)
            {
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getCancelacionSaldos");
            }
        }

        public RespuestaSubCuenta getSubCuentasMaria(string aduana, SubCuentaDatos subCuentaDatos)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getSubCuentasMaria");

                RespuestaSubCuenta response = new RespuestaSubCuenta();
                KitSockManager kitSocket = new KitSockManager(aduana);
                // Sends the SubCuentaDatos filter as given; the aduana argument only selects the
                // KitSockManager.
                KITSOCK32.SrvBuf respuestaKit = kitSocket.getSubCuenta(subCuentaDatos);

                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    response.ListSubCuenta = new System.Collections.Generic.List<SubCuenta>();
                    for (short i = 1; i < respuestaKit.MaxLine; i++)// lineas
                    {

                        if (respuestaKit[i] > 1)
                        {
                            SubCuenta subCuenta = new SubCuenta
                            {
                                Anio = respuestaKit.GetField(i, 0),
                                TipoSubCuenta = respuestaKit.GetField(i, 1),
                                MedioDeposito = respuestaKit.GetField(i, 2),
                                NroDeposito = respuestaKit.GetField(i, 3),
                                ImporteDeposito = respuestaKit.GetField(i, 4),
                                FechaAcreditacion = respuestaKit.GetField(i, 5),
                                SaldoPendienteAfectacion = respuestaKit.GetField(i, 6),
                            };
                            response.ListSubCuenta.Add(subCuenta);
                        }
                    }
                }
                else
                {
                    // A non-OK status returns the response with no result and no list set by this
                    // method.
                    return response;
                }

                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaSubCuenta response = new RespuestaSubCuenta();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getSubCuentasMaria");
            }
        }

        public RespuestaConsultaGarantias getConsultaGarantias(BusquedaGarantias busqueda)
        {
            try
            {
                RespuestaConsultaGarantias response = new RespuestaConsultaGarantias();
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getConsultaGarantias");

                // KitUtil.validarBusquedaGarantia runs first, and its failure returns before any
                // socket is built.
                var validacion = KitUtil.validarBusquedaGarantia(busqueda);
                if (!validacion.Exito)
                {
                    response.setResultado(false, validacion.CodError, validacion.Msg);
                    return response;
                }

                KitSockManager kitSocket = new KitSockManager(busqueda.Aduana);
                KITSOCK32.SrvBuf respuestaKit = kitSocket.getConsultaGarantias(busqueda);

                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    response.ConsultaGarantias = new System.Collections.Generic.List<ConsultaGarantia>();

                    // Unlike the subcuenta and oficializadas lists, every line from 1 up is mapped
                    // without the indexer check, so a short line still becomes an entry.
                    for (short i = 1; i < respuestaKit.MaxLine; i++)// lineas
                    {
                        // Field 10 is not read, and the search keys CuitImpoExpo, CuitDespa and
                        // Aduana from busqueda are copied onto every row.
                        ConsultaGarantia consulta = new ConsultaGarantia
                        {
                            NroGarantia = respuestaKit.GetField(i, 0),
                            ClaseGarantia = respuestaKit.GetField(i, 1),
                            TipoGarantia = respuestaKit.GetField(i, 2),
                            MotivoConstitucion = respuestaKit.GetField(i, 3),
                            CodigoGarante = respuestaKit.GetField(i, 4),
                            NroExtGarantia = respuestaKit.GetField(i, 5),
                            ImporteGarantia = respuestaKit.GetField(i, 6),
                            FechaCreacion = respuestaKit.GetField(i, 7),
                            Estado = respuestaKit.GetField(i, 8),
                            DevBloqueada = respuestaKit.GetField(i, 9),
                            TotalAfectado = respuestaKit.GetField(i, 11),
                            TotalDisponible = respuestaKit.GetField(i, 12),
                            NombreImportadorExportador = respuestaKit.GetField(i, 13),
                            Moneda = respuestaKit.GetField(i, 14),
                            FechaEstado = respuestaKit.GetField(i, 15),
                            NombreGarante = respuestaKit.GetField(i, 16),
                            CuitImpoExpo = busqueda.CuitImpoExpo,
                            CuitDespa = busqueda.CuitDespa,
                            Aduana = busqueda.Aduana
                        };
                        response.ConsultaGarantias.Add(consulta);
                    }
                    return response;
                }

                // Any non-OK status yields the generic ERROR code and text.
                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaGarantias response = new RespuestaConsultaGarantias();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getConsultaGarantias");
            }
        }
        /// <param name="manifiesto"></param>
        /// <param name="puerto"></param>
        /// <param name="documentoTransporte"> Este numero se obtiene llamando primero al metodo getConsultaManifiesto y no debe pasarse en modo generico.</param>
        /// <param name="aduana"></param>
        /// <returns></returns>
        public RespuestaConsultaBultos getConsultaDeBultos(string manifiesto, string puerto, string documentoTransporte, string aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getConsultaDeBultos");

                RespuestaConsultaBultos response = new RespuestaConsultaBultos();
                KitSockManager kitSocket = new KitSockManager(aduana);
                // Asks for the bultos tab of one manifest, port and transport document.
                KITSOCK32.SrvBuf respuestaKit = kitSocket.consultaDeBultosSolapaBultos(manifiesto, puerto, documentoTransporte, aduana);
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    // Needs at least one data line: with MaxLine 1 the success set above is
                    // overwritten by the ERROR result at the bottom and consultaBultos stays
                    // unassigned.
                    if (respuestaKit.MaxLine > 1)
                    {
                        response.consultaBultos = new KitSock.ConsultaBultos
                        {
                            CodigoEmbalaje = respuestaKit.GetField(1, 0),
                            CantidadTotal = respuestaKit.GetField(1, 1),
                            CantidadParcial = respuestaKit.GetField(1, 2),
                            PesoVolumen = respuestaKit.GetField(1, 3),
                            UnidadDeMedida = respuestaKit.GetField(1, 4),
                            NroDeBulto = respuestaKit.GetField(1, 5),
                            CantidadAAfectar = respuestaKit.GetField(1, 6),
                            TipoEmbalaje = respuestaKit.GetField(1, 7),
                            CantSobFaltantes = respuestaKit.GetField(1, 9),
                        };
                        return response;
                    }
                }

                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaBultos response = new RespuestaConsultaBultos();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getConsultaDeBultos");
            }
        }

        public RespuestaConsultaManifiestos getConsultaManifiesto(string puerto, string documentoTransporte, string aduana)
        {
            try
            {
                // This method's INI and FIN log entries carry the getConsultaDeBultos label, so
                // both methods appear under that name in the log.
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getConsultaDeBultos");

                RespuestaConsultaManifiestos response = new RespuestaConsultaManifiestos();
                KitSockManager kitSocket = new KitSockManager(aduana);
                KITSOCK32.SrvBuf respuestaKit = kitSocket.consultaDeBultosManifiesto(puerto, documentoTransporte, aduana);
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    int lineas = respuestaKit.MaxLine;
                    response.consultaManifiesto = new System.Collections.Generic.List<KitSock.ConsultaManifiesto>();
                    // Maps every line from 1 to MaxLine minus 1 with no skip check; fields 8, 10
                    // to 12 and 16 are not read, and the request's puerto, documento and aduana
                    // are added to each entry.
                    for (short i = 1; i < lineas; i++)
                    {
                        ConsultaManifiesto tempManif = new ConsultaManifiesto
                        {
                            Manifiesto = respuestaKit.GetField(i, 0),
                            Marca = respuestaKit.GetField(i, 1),
                            CuitAgenteTransporte = respuestaKit.GetField(i, 2),
                            NombreTranspore = respuestaKit.GetField(i, 3),
                            FechaArribo = respuestaKit.GetField(i, 4),
                            Via = respuestaKit.GetField(i, 5),
                            Bandera = respuestaKit.GetField(i, 6),
                            TipoEmbalaje = respuestaKit.GetField(i, 7),
                            Fraccionado = respuestaKit.GetField(i, 9),
                            Deposito = respuestaKit.GetField(i, 13),
                            CierreIngresoDeposito = respuestaKit.GetField(i, 14),
                            Consolidado = respuestaKit.GetField(i, 15),
                            EstadoManifiesto = respuestaKit.GetField(i, 17),
                            NombreAgenteTranspore = respuestaKit.GetField(i, 18),
                            xxxxx = respuestaKit.GetField(i, 19),
                            Puerto = puerto,
                            DocumentoTransporte = documentoTransporte,
                            Aduana = aduana
                        };
                        response.consultaManifiesto.Add(tempManif);
                    }
                    return response;
                }

                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaManifiestos response = new RespuestaConsultaManifiestos();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getConsultaDeBultos");
            }
        }
        /// <summary>
        /// Sacar la tabla ISO-3166 de aeropuertos --> Europa del kit  -->  Saca la tabla completa
        /// </summary>
        /// <param name="aduana"></param>
        /// <returns></returns>
        public RespuestaConsultaTablaCIE getTablaCIE(string aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getTablaCIE");

                RespuestaConsultaTablaCIE response = new RespuestaConsultaTablaCIE();
                var kitSocket = new KitSockManager(aduana);
                // getTabla takes a table code; each data line carries a whole row in field 0, with
                // its values separated by '@'.
                var respuestaKit = kitSocket.getTabla("CIE");
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    int lineas = respuestaKit.MaxLine;
                    response.consultaAeroPuertos = new System.Collections.Generic.List<ConsultaCIE>();
                    for (short i = 1; i < lineas; i++)
                    {
                        var tempCIE = new ConsultaCIE();
                        // Split keeps empty parts, so "A@" gives "A" and an empty string; a row
                        // with no '@' has one part, and campos[1] then throws
                        // IndexOutOfRangeException, which the catch turns into an error response
                        // for the whole table.
                        string[] campos = respuestaKit.GetField(i, 0).Split(new Char[] { '@' });
                        tempCIE.CCIE = campos[0];
                        tempCIE.LCIE = campos[1];
                        response.consultaAeroPuertos.Add(tempCIE);
                    }
                    return response;
                }

                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaTablaCIE response = new RespuestaConsultaTablaCIE();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getTablaCIE");
            }
        }
        /// <summary>
        /// Sacar la tabla ISO-3166 de puertos maritimos fijos y no Europa  --> Ver del kit
        /// P.E  Buenos Aires tiene codigo ARBUE
        /// </summary>
        /// <param name="aduana"></param>
        /// <returns></returns>
        public RespuestaConsultaTablaPOR getTablaPOR(string aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getTablaPOR");

                RespuestaConsultaTablaPOR response = new RespuestaConsultaTablaPOR();
                KitSockManager kitSocket = new KitSockManager(aduana);
                // Each POR row needs six '@'-separated parts, mapped in order; the aduana argument
                // is added to each entry.
                var respuestaKit = kitSocket.getTabla("POR");
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    int lineas = respuestaKit.MaxLine;
                    response.consultaPuertos = new System.Collections.Generic.List<ConsultaPOR>();
                    for (short i = 1; i < lineas; i++)
                    {
                        var tempPOR = new ConsultaPOR();
                        // Parts beyond index 5 are ignored, while fewer than six throw and discard
                        // every row already read, because the catch builds a new response.
                        string[] campos = respuestaKit.GetField(i, 0).Split(new Char[] { '@' });
                        tempPOR.CPOR = campos[0];
                        tempPOR.LPOR = campos[1];
                        tempPOR.CPORPAY = campos[2];
                        tempPOR.CPORIND = campos[3];
                        tempPOR.DPOREFF = campos[4];
                        tempPOR.DPORFIN = campos[5];
                        tempPOR.ADUANA = aduana;
                        response.consultaPuertos.Add(tempPOR);
                    }
                    return response;
                }

                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaTablaPOR response = new RespuestaConsultaTablaPOR();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getTablaPOR");
            }

        }
        /// <summary>
        /// Obtiene una tabla de Puerto que se podra realizar llamda de importacion y exportacion.
        /// </summary>
        /// <param name="aduana"></param>
        /// <returns></returns>
        public RespuestaConsultaTablaMAG getTablaMAG(string aduana)
        {
            try
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("INI getTablaMAG");

                RespuestaConsultaTablaMAG response = new RespuestaConsultaTablaMAG();
                KitSockManager kitSocket = new KitSockManager(aduana);
                // Same row format as the other tables, with nine '@'-separated parts per MAG row
                // read in order into the entry.
                KITSOCK32.SrvBuf respuestaKit = kitSocket.getTabla("MAG");
                if (respuestaKit.GetField(0, 0) == "OK")
                {
                    response.setResultado(true, "OK", "OK");
                    int lineas = respuestaKit.MaxLine;
                    response.consultaTablaMAG = new System.Collections.Generic.List<KitSock.ConsultaMAG>();
                    for (short i = 1; i < lineas; i++)
                    {
                        ConsultaMAG tempMAG = new ConsultaMAG();
                        // A row with fewer than nine parts throws on the first missing index, and
                        // the catch replaces the whole table with an error response.
                        string[] campos = respuestaKit.GetField(i, 0).Split(new Char[] { '@' });
                        tempMAG.CMAGCODBUR = campos[0];
                        tempMAG.CMAG = campos[1];
                        tempMAG.TMAG = campos[2];
                        tempMAG.LMAG = campos[3];
                        tempMAG.CMAGDEPVIR = campos[4];
                        tempMAG.CMAGIND = campos[5];
                        tempMAG.DMAGEFF = campos[6];
                        tempMAG.DMAGFIN = campos[7];
                        tempMAG.CMAGINDZF = campos[8];
                        response.consultaTablaMAG.Add(tempMAG);
                    }
                    return response;
                }

                response.setResultado(false, "ERROR", "ERROR");
                return response;
            }
            catch (Exception ex)
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Error(ex.ToString());
                RespuestaConsultaTablaMAG response = new RespuestaConsultaTablaMAG();
                response.setResultado(false, "ERROR", ex.Message);
                return response;
            }
            finally
            {
                MyLog.getLog("PrivenexMyMariaKitSock").Debug("FIN getTablaMAG");
            }
        }


        #region ayudante
        /// <summary>
        /// Translates the rejection codes that the single-argument avisoDeCargaEnviar reads from
        /// field (0,1) into text; unknown codes, and null, come back unchanged, so the message can
        /// be the same as the code.
        /// </summary>
        private string getError(string codigoError)
        {
            if (codigoError == "MALFECHA")
            {
                return "8021 - La hora de aviso de carga debe ser superior";
            }
            else if (codigoError == "NODDT")
            {
                return "Falta valores para Despacho, Cuit expo o Cuit impo ";
            }
            else
            {
                return codigoError;
            }
        }
        #endregion

    }
}
