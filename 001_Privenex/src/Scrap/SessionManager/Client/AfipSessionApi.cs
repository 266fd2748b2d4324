/*
 * Client for the session-manager HTTP service. Construction first asks the configuration service
 * for the entry named sessionmanagerurl and stores it as ApiUrl. Every request method then builds
 * a GET query on that base, escaping each argument, and wraps the body in AfipSessionApiResponse.
 * A WebException is caught and returned as an error response instead of thrown, so callers check
 * WrappedException or ParsedResponse. Other exceptions, including JSON parse errors on a success
 * body, still propagate.
 */
using Privenex.Afip.LoginV2;
using Privenex.JaldeMex.CoreLib.Models;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.WebService;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Privenex.Scrap.SessionManager.Client
{
    public class AfipSessionApi
    {
        public string ApiUrl { get; private set; }

        /// <summary>
        /// Makes a blocking network call, so construction fails with a WebException or
        /// ArgumentNullException if configuration cannot be read.
        /// </summary>
        public AfipSessionApi()
        {
            GetApiUrl();
        }

        private void GetApiUrl()
        {
            string WebServUrl = ConfiguracionUtils.ObtenerUrlLogin(false);
            using (WebClient client = new WebClient())
            {
                client.Headers["content-type"] = "application/json";
                IdentificacionAplicacionWS identificacion = IdentificacionUtils.ObtenerIdentificacion();
                // The identity sent is the caller's, with the application name, project and
                // solution replaced by fixed values.
                identificacion.Aplicacion.Nombre = "Afip Shared";
                identificacion.Aplicacion.Proyecto = "Privenex.Scrap.AfipShared";
                identificacion.Aplicacion.Solucion = "Privenex.JaldeMex";
                string ApiResp = client.UploadString(WebServUrl + "api/Configuracion/PostObtenerConfiguraciones", JsonConvert.SerializeObject(identificacion));
                // The match ignores case and surrounding spaces, so ' SessionManagerUrl ' is
                // found; a null Nombre would throw, and the first match wins.
                ConfiguracionAplicacionWS Url = JsonConvert.DeserializeObject<List<ConfiguracionAplicacionWS>>(ApiResp).FirstOrDefault(x => x.Nombre.Trim().ToLower() == "sessionmanagerurl");
                // A missing entry or a blank value both end construction with
                // ArgumentNullException.
                if (string.IsNullOrWhiteSpace(Url?.Valor))
                    throw new ArgumentNullException("ApiUrl");
                ApiUrl = Url.Valor;
            }
        }

        private static string EscaparParametro(string value)
        {
            // Null becomes an empty parameter, so a null Token is sent as 'Token=' rather than
            // omitted; other values are percent-encoded, e.g. 'a&b' becomes 'a%26b'.
            return value is null ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// Optional Token, Id and Captcha are always sent, empty when null; the parsed payload is a
        /// ResponseAfip.
        /// </summary>
        public AfipSessionApiResponse<ResponseAfip> Login(string Cuit, string Password, string Token = null, string Id = null, string Captcha = null)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // SecurityProtocol is process-wide, so each call re-sets it for every
                    // connection in the application before the request is made.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string ApiResp = client.DownloadString(ApiUrl + $"/AfipSession/Login?Cuit={EscaparParametro(Cuit)}&Password={EscaparParametro(Password)}&Token={EscaparParametro(Token)}&Id={EscaparParametro(Id)}&Captcha={EscaparParametro(Captcha)}");
                    return new AfipSessionApiResponse<ResponseAfip>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                // WebClient raises WebException on an HTTP error status, so the error body is
                // parsed here the same way a success body is.
                return new AfipSessionApiResponse<ResponseAfip>(Ex);
            }
        }

        public AfipSessionApiResponse<ResponseAppAfip> GetApp(string Cuit, string Service, string Password = null, string Token = null, bool KillOnFail = true)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    // KillOnFail is formatted with bool.ToString, so the query carries 'True' or
                    // 'False'.
                    string ApiResp = client.DownloadString($"{ApiUrl}/AfipSession/GetApp?Cuit={EscaparParametro(Cuit)}&Service={EscaparParametro(Service)}&Password={EscaparParametro(Password)}&Token={EscaparParametro(Token)}&KillOnFail={KillOnFail}");
                    return new AfipSessionApiResponse<ResponseAppAfip>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                return new AfipSessionApiResponse<ResponseAppAfip>(Ex);
            }
        }

        public AfipSessionApiResponse<AfipSessionUnitClient> GetSessionInfo(string Cuit)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string ApiResp = client.DownloadString(ApiUrl + $"/AfipSession/GetSessionInfo?Cuit={EscaparParametro(Cuit)}");
                    return new AfipSessionApiResponse<AfipSessionUnitClient>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                return new AfipSessionApiResponse<AfipSessionUnitClient>(Ex);
            }
        }

        /// <summary>
        /// With Id null the query is 'ListSessions?Id=' with an empty value.
        /// </summary>
        public AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>> ListSessions(string Id = null)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string ApiResp = client.DownloadString(ApiUrl + $"/AfipSession/ListSessions?Id={EscaparParametro(Id)}");
                    return new AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                return new AfipSessionApiResponse<IEnumerable<AfipSessionUnitClient>>(Ex);
            }
        }

        public AfipSessionApiResponse<string> RemoveSessionByCuit(string Cuit)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string ApiResp = client.DownloadString(ApiUrl + $"/AfipSession/RemoveSessionByCuit?Cuit={EscaparParametro(Cuit)}");
                    return new AfipSessionApiResponse<string>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                return new AfipSessionApiResponse<string>(Ex);
            }
        }

        /// <summary>
        /// Both remove calls expect a string payload; only the query key differs, Cuit versus Id.
        /// </summary>
        public AfipSessionApiResponse<string> RemoveSessionById(string Id)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                    string ApiResp = client.DownloadString(ApiUrl + $"/AfipSession/RemoveSessionById?Id={EscaparParametro(Id)}");
                    return new AfipSessionApiResponse<string>(ApiResp);
                }
            }
            catch (WebException Ex)
            {
                return new AfipSessionApiResponse<string>(Ex);
            }
        }
    }
}
