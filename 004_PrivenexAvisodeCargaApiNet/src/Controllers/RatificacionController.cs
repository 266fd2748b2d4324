/*
 * Provides the Web API endpoints for AFIP session handling and for ratifying dispatches through a
 * scraper. Most actions follow one pattern: answer 400 with the model state when validation fails,
 * call AfipSessionApi, AfipRatificacion or RatificacionDA, and wrap the result in an
 * HttpResponseMessage. Caller identity comes from the Authorization header's parameter, split on
 * colons. The first part is resolved through TokenManager into a client number, which limits
 * session listing and removal to the caller. The second part names the user in log lines built by
 * CampoMensajeLog. TryRatificarDespacho also stores each completed attempt through RatificacionDA.
 */
using Privenex.AutomatizadorMaria.Datos;
using Privenex.MyMaria.KitSock;
using Privenex.Scrap.Ratificacion.CoreApp;
using Privenex.Scrap.SessionManager.Client;
using Privenex.JaldeMex.CoreLib.Models;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades;
using Log = Privenex.Util.Log;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Privenex.Afip.LoginV2;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using System.Net.Http.Headers;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// Every action here is POST, and every action except Dummy carries CustomAuthenticationFilter.
    /// </summary>
    public class RatificacionController : ApiController
    {
        /// <summary>
        /// Returns historical ratification records for one despachante CUIT within a date range.
        /// When the query yields null or an empty list, the reply is still 200 but its body is a
        /// plain message string instead of a list, so callers must handle both body shapes.
        /// </summary>
        [ResponseType(typeof(List<RatificacionDespachoHistorico>))]
        [HttpPost]
        [CustomAuthenticationFilter]
        public HttpResponseMessage getRatificacionesDespachosHistoricosPorFecha([FromBody] ParamGetHistoricoRatificacionDespachosPorFecha model)
        {
            KitMaria kit = new KitMaria();
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            // FechaDesde and FechaHasta are passed as received, so whether the range bounds are
            // inclusive is decided inside RatificacionDA.
            List<RatificacionDespachoHistorico> registros = RatificacionDA.ObtenerRatificacionDespachoHistoricoPorFecha(model.CuitDespachante, model.FechaDesde, model.FechaHasta);
            if (registros == null || registros.Count == 0)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, "Sin registros historicos")}");
                return Request.CreateResponse("Sin datos de registros historicos");

            }

            return Request.CreateResponse(HttpStatusCode.OK, registros);
        }

        /// <summary>
        /// Logs the caller's User-Agent header and echoes it back with 200. It reads no body and
        /// has no authentication attribute.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Dummy()
        {
            var rs = Request;

            Log.MyLog.getLog().Info($"Dummy // [UserAgent]:({ rs.Headers.UserAgent})");

            return Request.CreateResponse(HttpStatusCode.OK, rs.Headers.UserAgent) ;
        }

        /// <summary>
        /// Returns session information for model.Cuit. Exceptions from AfipSessionApi are caught
        /// and turned into a 500 whose body is only the exception message.
        /// </summary>
        [ResponseType(typeof(AfipSessionApiResponse<AfipSessionUnitClient>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage GetSessionInfo(ParamGetSessionInfo model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");

                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };
            // This initial value is never returned: the try block replaces it, and the catch block
            // returns its own response early.
            HttpResponseMessage response = new HttpResponseMessage();
            try
            {
                AfipSessionApi CliSessionApi = new AfipSessionApi();
                AfipSessionApiResponse<AfipSessionUnitClient> sesion = CliSessionApi.GetSessionInfo(model.Cuit);
                response = Request.CreateResponse(sesion);
            }
            catch (Exception ex)
            {
                Log.MyLog.getLog().Error($"GetSessionInfo  Error: {ex.Message}");
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }

            return response;
        }

        /// <summary>
        /// Requests an application session for the CUIT, passing NombreAplicacion, Password, Token
        /// and KillOnFail through unchanged. There is no client-number check and no try/catch, so
        /// any exception propagates out of the action.
        /// </summary>
        [ResponseType(typeof(List<ResponseAfip>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage GetApp(ParamGetApp model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");

                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };

            AfipSessionApi CliSessionApi = new AfipSessionApi();
            AfipSessionApiResponse<ResponseAppAfip> sesion = CliSessionApi.GetApp(model.Cuit, model.NombreAplicacion, model.Password, model.Token, model.KillOnFail);
            return Request.CreateResponse(sesion);
        }

        [ResponseType(typeof(List<AfipSessionApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage ListSessions(ParamListSessions model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };

            // The requested Id must be non-empty and must equal the client number derived from the
            // caller's token. For example, if the token resolves to "123", an Id of "123" proceeds
            // and an Id of "124" gets 403.
            if (string.IsNullOrEmpty(model.Id) || model.Id != ObtenerNroClientePrivenex(Request))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden, "El Id no es el del cliente del token");
            }

            AfipSessionApi CliSessionApi = new AfipSessionApi();
            AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>> sesiones = CliSessionApi.ListSessions(model.Id);
            return Request.CreateResponse(sesiones);
        }
        /// <summary>
        /// Passes null as the client Id to ListSessions. What null selects is decided by
        /// AfipSessionApi.
        /// </summary>
        [ResponseType(typeof(List<AfipSessionApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage ListSessions_NoParam()
        {
            AfipSessionApi CliSessionApi = new AfipSessionApi();
            AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>> sesiones = CliSessionApi.ListSessions(null);
            return Request.CreateResponse(sesiones);
        }

        [ResponseType(typeof(List<AfipSessionApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage RemoveSessionById(ParamRemoveSession model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };

            // This is the same ownership check as ListSessions. model.Id reaches RemoveSessionById
            // only when it equals the caller's own client number.
            if (string.IsNullOrEmpty(model.Id) || model.Id != ObtenerNroClientePrivenex(Request))
            {
                return Request.CreateResponse(HttpStatusCode.Forbidden, "El Id no es el del cliente del token");
            }

            AfipSessionApi CliSessionApi = new AfipSessionApi();
            AfipSessionApiResponse<string> sesiones = CliSessionApi.RemoveSessionById(model.Id);
            return Request.CreateResponse(sesiones);
        }

        /// <summary>
        /// Removes sessions keyed by model.CuitLogin. Unlike RemoveSessionById, the token's client
        /// number is not compared with anything here.
        /// </summary>
        [ResponseType(typeof(List<AfipSessionApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage RemoveSessionByCuit(ParamRemoveSession model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };

            AfipSessionApi CliSessionApi = new AfipSessionApi();
         
            AfipSessionApiResponse<string> sesiones = CliSessionApi.RemoveSessionByCuit(model.CuitLogin);
            return Request.CreateResponse(sesiones);
        }

        /// <summary>
        /// Lists sessions using the client number taken from the token rather than from a request
        /// body. A null or empty lookup result yields 500.
        /// </summary>
        [ResponseType(typeof(List<AfipSessionApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage ListSessions_TK_IdCliente()
        {
            AfipSessionApi CliSessionApi = new AfipSessionApi();

            string idClientePrivenex = ObtenerNroClientePrivenex(Request);

            // When there is no Authorization header, the helper returns "-". That value is not
            // empty, so it passes this check.
            if (string.IsNullOrEmpty(idClientePrivenex))
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, $"Campo TK_idClientePrivenex: IsNullOrEmpty");
            }

            AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>> sesiones = CliSessionApi.ListSessions(idClientePrivenex);
            return Request.CreateResponse(sesiones);
        }

        /// <summary>
        /// Logs in to the session service for model.Cuit and tags the session with the caller's
        /// client number from the token. The captcha value is forwarded as given.
        /// </summary>
        [ResponseType(typeof(List<ResponseAfip>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage Login(ParamLoginAFIP model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            var rs = Request;

            string nroClientePrivenex = ObtenerNroClientePrivenex(Request);

            Log.MyLog.getLog().Info($"Ratificacion.Login // [UserAgent]:({ rs.Headers.UserAgent})  IdClientePrivenex:{nroClientePrivenex}");
            Log.MyLog.getLog().Info($"{CampoMensajeLog(Request, model.ToString())}");
            // Both log lines above are written before this check, so even rejected calls are
            // recorded with their User-Agent and client number.
            if (string.IsNullOrEmpty(nroClientePrivenex))
            {
                return Request.CreateResponse(HttpStatusCode.InternalServerError, $"Campo TK_idClientePrivenex: IsNullOrEmpty");
            }

            AfipSessionApi CliSessionApi = new AfipSessionApi();
            AfipSessionApiResponse<ResponseAfip>  login = CliSessionApi.Login(model.Cuit, model.Password, model.Token, nroClientePrivenex, model.Captcha);
            return Request.CreateResponse(login);
        }

        /// <summary>
        /// Reads the Authorization parameter as colon-separated parts and resolves the first part
        /// through TokenManager. For example, the parameter "abc:juan" looks up "abc". It returns
        /// "-" when the header is absent. If the parameter has no colon, Split yields a single
        /// element and the whole string is looked up.
        /// </summary>
        private string ObtenerNroClientePrivenex(HttpRequestMessage rs)
        {
            string IdCliente = string.Empty;
            if (rs.Headers.Authorization == null) { return "-"; }
            string data = rs.Headers.Authorization.Parameter;
            string[] arrayTokenWToken = data.Split(':');
            string tokenW = arrayTokenWToken[0];
            IdCliente = TokenManager.GetNroClientePrivenex(tokenW);
            return IdCliente;
        }
        /// <summary>
        /// Builds "&lt;path&gt; - [&lt;user&gt;] - &lt;detail&gt;", where user is the second
        /// colon-separated part of the Authorization parameter. For example, path "/p", parameter
        /// "abc:juan" and detail "x" give "/p - [juan] - x". Index [1] is read directly, so the
        /// parameter must contain at least one colon.
        /// </summary>
        private string CampoMensajeLog(HttpRequestMessage rs, string Detalle)
        {
            string mensaje = string.Empty;
            var endpoint = rs.RequestUri.LocalPath;
            string data = rs.Headers.Authorization.Parameter;
            string[] arrayTokenWToken = data.Split(':');
            string usuario = arrayTokenWToken[1];
            mensaje = endpoint + " - [" + usuario + "] - " + Detalle;
            return mensaje;
        }


        /// <summary>
        /// Follows the same flow as the date-range query, but hands the whole model to
        /// RatificacionDA for filtering. Empty results again produce a 200 with a text message.
        /// </summary>
        [ResponseType(typeof(List<RatificacionDespachoHistorico>))]
        [HttpPost]
        [CustomAuthenticationFilter]
        public HttpResponseMessage getRatificacionDespachoHistorico([FromBody] ParamGetHistoricoRatificacionDespacho model)
        {
            KitMaria kit = new KitMaria();

            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            
            List<RatificacionDespachoHistorico> registros= RatificacionDA.ObtenerRatificacionDespachoHistorico(model);
            if (registros== null || registros.Count == 0)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, "Sin registros historicos")}");
                return Request.CreateResponse("Sin datos de registros historicos");

            }

            return Request.CreateResponse(HttpStatusCode.OK, registros);
        }

        /// <summary>
        /// Runs AfipRatificacion.CanRatificar on a copy of the request model. It returns the call's
        /// result together with the message and scrape result that the call leaves on that copy.
        /// </summary>
        [ResponseType(typeof(ResultadoCanRatificarDespacho))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage CanRatificarDespacho(Scrap.AfipShared.CoreLib.Models.RatificacionModel model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");

                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };
            // The dispatch identifier is logged as Anio, Aduana, TipoDeclaracion, Secuencia and
            // DigitoVerificador concatenated with no separators.
            Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"CanRatificarDespacho:{model.Anio}{model.Aduana}{model.TipoDeclaracion}{model.Secuencia}{model.DigitoVerificador}CuitDespa:{model.CuitDespa}")}");
            Privenex.Scrap.Ratificacion.CoreApp.AfipRatificacion Ratif = new Privenex.Scrap.Ratificacion.CoreApp.AfipRatificacion();
            // A fresh RatificacionModel is filled field by field from the request. ScrapResult is
            // not copied, so it keeps its default until CanRatificar sets it. Any new field on the
            // model must also be copied here, or it will not reach the scraper.
            var RatifModel = new Scrap.AfipShared.CoreLib.Models.RatificacionModel
            {
                Aduana = model.Aduana,
                Anio = model.Anio,
                CanalAsignado = model.CanalAsignado,
                CuitDespa = model.CuitDespa,
                DigitoVerificador = model.DigitoVerificador,
                EmpresaCombo = model.EmpresaCombo,
                PassLogin = model.PassLogin,
                ResultMessage = model.ResultMessage,
                Secuencia = model.Secuencia,
                TipoAgente = model.TipoAgente,
                TipoDeclaracion = model.TipoDeclaracion,
                CuitLogin = model.CuitLogin
            };
            ResultadoCanRatificarDespacho respuestaCan;
            try
            {
                Log.MyLog.getLog().Info($"var Success = Ratif.CanRatificar(RatifModel);....");
                CanRatificarResult Success = Ratif.CanRatificar(RatifModel);
                Log.MyLog.getLog().Info("RatifModel.ResultMessage:" + RatifModel.ResultMessage);
                // ResultMessage and ScrapResult are read back from RatifModel after the call, so
                // CanRatificar reports through the object it receives as well as through its
                // return value.
                respuestaCan = new ResultadoCanRatificarDespacho(RatifModel.ResultMessage, RatifModel.ScrapResult, Success);
            }
            catch (Exception ex)
            {
                // Any exception becomes a 500 whose body is only the exception message. The
                // response-serialization and CampoMensajeLog lines below are skipped on that path.
                Log.MyLog.getLog().Error($"CanRatificar  Error: {ex.Message}");
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
            Log.MyLog.getLog().Info($"CanRatificar() :{Request?.Method} {Request?.RequestUri}");
            // Serializes the response with Json.NET only for the log line. The body sent to the
            // client is produced separately by Web API's formatter.
            string responseContent = JsonConvert.SerializeObject(respuestaCan);
            Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, responseContent)}");
            return Request.CreateResponse(HttpStatusCode.OK,respuestaCan);
        }

        /// <summary>
        /// Attempts the ratification through AfipRatificacion.TryRatificarDespacho. When the call
        /// does not throw, the attempt is logged and stored through RatificacionDA before answering
        /// 200.
        /// </summary>
        [ResponseType(typeof(ResultadoTryRatificarDespacho))]
        [CustomAuthenticationFilter]
        [HttpPost]
        public HttpResponseMessage TryRatificarDespacho(Scrap.AfipShared.CoreLib.Models.RatificacionModel model)
        {
            if (!ModelState.IsValid)
            {
                Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"Parametros no validos o incompletos")}");

                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            };
            Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, $"TryRatificarDespacho:{model.Anio}{model.Aduana}{model.TipoDeclaracion}{model.Secuencia}{model.DigitoVerificador}CuitDespa:{model.CuitDespa}")}");
            Privenex.Scrap.Ratificacion.CoreApp.AfipRatificacion Ratif = new Privenex.Scrap.Ratificacion.CoreApp.AfipRatificacion();
            

            // The field-by-field copy matches the one in CanRatificarDespacho, and ScrapResult is
            // again left for the scraper to fill. Keep both copies in step when the model changes.
            var RatifModel = new Scrap.AfipShared.CoreLib.Models.RatificacionModel
            {
                Aduana = model.Aduana,
                Anio = model.Anio,
                CanalAsignado = model.CanalAsignado,
                CuitDespa = model.CuitDespa,
                DigitoVerificador = model.DigitoVerificador,
                EmpresaCombo = model.EmpresaCombo,
                PassLogin = model.PassLogin,
                ResultMessage = model.ResultMessage,
                Secuencia = model.Secuencia,
                TipoAgente = model.TipoAgente,
                TipoDeclaracion = model.TipoDeclaracion,
                CuitLogin = model.CuitLogin
            };

            ResultadoTryRatificarDespacho respuesta;
            try
            {
                Log.MyLog.getLog().Info($"var Success = Ratif.TryRatificarDespacho(RatifModel);....");
                bool Success = Ratif.TryRatificarDespacho(RatifModel);
                Log.MyLog.getLog().Info("RatifModel.ResultMessage:" + RatifModel.ResultMessage);
                 // The response carries ResultMessage and ScrapResult exactly as the scraper call
                 // left them on RatifModel.
                 respuesta = new ResultadoTryRatificarDespacho(RatifModel.ResultMessage, RatifModel.ScrapResult);
            }
            catch (Exception ex)
            {
                Log.MyLog.getLog().Error($"TryRatificarDespacho  Error: {ex.Message}");
                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
            Log.MyLog.getLog().Info($"TryRatificarDespacho() :{Request?.Method} {Request?.RequestUri}");
            string responseContent = JsonConvert.SerializeObject(respuesta);
            Log.MyLog.getLog().Info($"{ CampoMensajeLog(Request, responseContent)}");

            // The attempt is stored only after a call that did not throw, and after logging. If
            // the insert itself throws, the caller gets no 200 even though the scrape has already
            // run.
            RatificacionDA.InsertarInformacionRatificacion(RatifModel, respuesta.ResultMessage, respuesta.ScrapResult);

            return Request.CreateResponse(HttpStatusCode.OK, respuesta);
        }

        /// <summary>
        /// Uses the same logic as ObtenerNroClientePrivenex. It returns "-" without an
        /// Authorization header, and otherwise resolves the first colon-separated part of the
        /// header's parameter through TokenManager.
        /// </summary>
        private string ObtenerNroClientePrivenex2(HttpRequestMessage rs)
        {
            string IdCliente = string.Empty;
            if (rs.Headers.Authorization == null) { return "-"; }
            string data = rs.Headers.Authorization.Parameter;
            string[] arrayTokenWToken = data.Split(':');
            string tokenW= arrayTokenWToken[0];
            IdCliente = TokenManager.GetNroClientePrivenex(tokenW);
            return IdCliente;
        }
    }
}
