/*
 * Calls a remote login service over HTTP and wraps each reply or failure in a typed result. The
 * constructor posts the application's identification to a configuration endpoint and keeps the
 * "autologinv2url" entry as the base URL. Each later call appends a GET query string to that base.
 * Successful bodies are parsed as JSON into ApiResponseWrapper<T>. A WebException becomes a result
 * holding the exception, the raw error body and, when that body is JSON, its parsed form, while
 * other exceptions reach the caller.
 */
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.JaldeMex.CoreLib.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace Privenex.AutoLoginV2.ClientLib {
    public class AutoLoginV2Api {
        public string ApiUrl { get; private set; }

        /// <summary>
        /// Construction makes a blocking network call, and any failure in the configuration lookup
        /// escapes from the constructor.
        /// </summary>
        public AutoLoginV2Api() {
            GetApiUrl();
        }

        private void GetApiUrl() {
            var Endpoint = Privenex.Utilidades.General.ConfiguracionUtils.ObtenerUrlLogin(false);
            using (var wc = new WebClient()) {
                wc.Headers["content-type"] = "application/json";
                var Identificacion = Privenex.Utilidades.General.IdentificacionUtils.ObtenerIdentificacion();
                Identificacion.Aplicacion.Nombre = "Afip Shared";
                Identificacion.Aplicacion.Proyecto = "Privenex.Scrap.AfipShared";
                Identificacion.Aplicacion.Solucion = "Privenex.JaldeMex";


                // The three Aplicacion fields are overwritten before serializing, so the
                // configuration request carries these fixed values instead of the ones
                // ObtenerIdentificacion returned.
                var ListaConfiguraciones = wc.UploadString(Endpoint + @"api/Configuracion/PostObtenerConfiguraciones", JsonConvert.SerializeObject(Identificacion));
                var ConfiguracionActual = JsonConvert.DeserializeObject<List<Privenex.Utilidades.General.Entidades.WebService.ConfiguracionAplicacionWS>>(ListaConfiguraciones);

                // The match ignores case and surrounding spaces, so " AutoLoginV2Url " matches
                // too, and only the first matching entry's Valor is used.
                var UrlAutoLoginV2 = ConfiguracionActual.FirstOrDefault(x => x.Nombre.Trim().ToLower() == "autologinv2url")?.Valor;

                if (String.IsNullOrWhiteSpace(UrlAutoLoginV2)) {
                    // A missing, empty or blank value makes the constructor throw, so no instance
                    // exists without a base URL.
                    throw new ArgumentNullException(nameof(ApiUrl));
                }

                this.ApiUrl = UrlAutoLoginV2;
            }

        }

        public AutoLoginV2ApiResponse<string> KitMariaRegistro(string CuitDespa, string CuitLogin, string UserId, string Pass = null, string TokenLogin = null, RolAutoLogin Rol = RolAutoLogin.Representante, ServicioAutoLogin Servicio = ServicioAutoLogin.FuncionesLogin) {
            try {
                using var wc = new WebClient();
                // This sets a process-wide setting before the request, so it also applies to every
                // other connection in the application.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                   | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // A null argument goes out as an empty value such as "Pass=". Rol and Servicio are
                // written as their enum member names without escaping.
                var url = $"{ApiUrl}/Login/KitMariaRegistro?CuitLogin={EscaparParametro(CuitLogin)}&CuitDespa={EscaparParametro(CuitDespa)}&UserId={EscaparParametro(UserId)}&Pass={EscaparParametro(Pass)}&TokenLogin={EscaparParametro(TokenLogin)}&Rol={Rol}&Servicio={Servicio}";
                var webResp = wc.DownloadString(url);
                return new AutoLoginV2ApiResponse<string>(webResp);
            } catch (WebException Ex) {
                return new AutoLoginV2ApiResponse<string>(Ex);
            }
        }

        public AutoLoginV2ApiResponse<string> KitDelegado(string CuitDespa, string CuitLogin = null, string Pass = null, string TokenLogin = null, string UserId = "External", ServicioAutoLogin Servicio = ServicioAutoLogin.FuncionesLogin) {
            try {
                using var wc = new WebClient();
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                   | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // The ?? restores "External" when a caller passes null explicitly, because the
                // parameter default only applies when the argument is omitted.
                var url = $"{ApiUrl}/Login/KitDelegado?CuitLogin={EscaparParametro(CuitLogin)}&CuitDespa={EscaparParametro(CuitDespa)}&UserId={EscaparParametro(UserId ?? "External")}&Pass={EscaparParametro(Pass)}&TokenLogin={EscaparParametro(TokenLogin)}&Servicio={Servicio}";
                var webResp = wc.DownloadString(url);
                return new AutoLoginV2ApiResponse<string>(webResp);
            } catch (WebException Ex) {
                return new AutoLoginV2ApiResponse<string>(Ex);
            }
        }

        public AutoLoginV2ApiResponse<Dictionary<string, string>> GetOperadoresComboKit(string CuitLogin = null, string Pass = null, string TokenLogin = null, string UserId = "External", ServicioAutoLogin Servicio = ServicioAutoLogin.FuncionesLogin) {
            try {
                using var wc = new WebClient();
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                                   | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;

                // Unlike the two kit calls, this query sends no CuitDespa.
                var webResp = wc.DownloadString($"{ApiUrl}/Login/GetOperadoresComboKit?CuitLogin={EscaparParametro(CuitLogin)}&UserId={EscaparParametro(UserId ?? "External" )}&Pass={EscaparParametro(Pass)}&TokenLogin={EscaparParametro(TokenLogin)}&Servicio={Servicio}");
                return new AutoLoginV2ApiResponse<Dictionary<string, string>>(webResp);
            } catch (WebException Ex) {
                return new AutoLoginV2ApiResponse<Dictionary<string, string>>(Ex);
            }
        }

        private static string EscaparParametro(string Valor) {
            // This turns null into an empty string and escapes reserved characters, so "a b&c"
            // becomes "a%20b%26c" and cannot break the query string.
            return Valor == null ? string.Empty : Uri.EscapeDataString(Valor);
        }
    }

    /// <summary>
    /// Each constructor fills one path. The string constructor sets RawApiResponse and
    /// ParsedResponse, and the exception constructor sets WrappedException and possibly
    /// ExceptionBodyText and ParsedResponse.
    /// </summary>
    public class AutoLoginV2ApiResponse<T> where T : class {
        public WebException WrappedException { get; set; }
        public string ExceptionBodyText { get; private set; }
        public String RawApiResponse { get; private set; }
        public ApiResponseWrapper<T> ParsedResponse { get; private set; }

        public AutoLoginV2ApiResponse(WebException Ex) {
            this.WrappedException = Ex;
            GetBody(Ex);
        }

        public AutoLoginV2ApiResponse(String ApiResponseString) {
            this.RawApiResponse = ApiResponseString;
            // The API methods catch only WebException, so a success body that is not valid JSON
            // throws a JsonException from here up to their caller.
            this.ParsedResponse = JsonConvert.DeserializeObject<ApiResponseWrapper<T>>(ApiResponseString);
        }

        private void GetBody(WebException Ex) {
            // Response is null when no HTTP reply arrived, for example on a connection failure,
            // and then ExceptionBodyText and ParsedResponse stay null.
            var Stream = Ex.Response?.GetResponseStream();
            if (Stream != null) {
                using (var sr = new StreamReader(Stream)) {
                    ExceptionBodyText = sr.ReadToEnd();
                    // Un cuerpo que no es JSON (una página de error) queda solo en ExceptionBodyText.
                    try { this.ParsedResponse = JsonConvert.DeserializeObject<ApiResponseWrapper<T>>(ExceptionBodyText); }
                    catch (JsonException) { }
                }
            }
        }
    }
}
