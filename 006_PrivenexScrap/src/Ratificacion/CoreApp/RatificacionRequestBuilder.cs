/*
 * Builds the HTTP requests for a server-side form flow. Private string methods assemble the form
 * bodies, which are handed with cookies and URIs to AfipRequestBuilder to create the actual
 * request. Each POST echoes the hidden page-state fields from the previous response, so a caller
 * must first load a page, read __VIEWSTATE, __VIEWSTATEGENERATOR and __EVENTVALIDATION, and only
 * then post. The shared CookieContainer carries the session between calls. The combo posts go to
 * the user-entry page, while the enter and accept posts go to the ratification entry URI.
 */
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using System;
using System.Net;
using System.Web;

namespace Privenex.Scrap.Ratificacion.CoreApp
{
    public class RatificacionRequestBuilder
    {
        public static string MgenController = "Raf.Web";
        public static string MgenHost = "serviciosadu.afip.gob.ar";

        /// <summary>
        /// Posts the declaration as if the btnIngresar button had been pressed, so the server runs
        /// that button's handler. The entry URI is passed for both URI arguments.
        /// </summary>
        public static HttpWebRequest BuildPostRatificacionIngresar(CookieContainer Cookies, string ViewState, string ViewStateGenerator, string EventValidation, RatificacionModel Ratificacion)
        {
            return AfipRequestBuilder.DefaultPostRequest(UrisAfip.RatificacionRafIngreso, UrisAfip.RatificacionRafIngreso, Cookies, RafPostIngresar(ViewState, ViewStateGenerator, EventValidation, Ratificacion), false, false);
        }

        static string RafPostIngresar(string ViewState, string ViewStateGenerator, string EventValidation, RatificacionModel Ratificacion)
        {
            // %24 is the encoded '$' separator of nested control names. Every value is
            // URL-encoded, so a view state containing '+', '/' or '=' reaches the server
            // unchanged.
            return "__EVENTTARGET=&__EVENTARGUMENT=&__VIEWSTATE=" + HttpUtility.UrlEncode(ViewState) + "&__VIEWSTATEGENERATOR=" + HttpUtility.UrlEncode(ViewStateGenerator) + "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(EventValidation) + "&oDeclaracion%24txtAnio=" + HttpUtility.UrlEncode(Ratificacion.Anio) + "&oDeclaracion%24txtAduana=" + HttpUtility.UrlEncode(Ratificacion.Aduana) + "&oDeclaracion%24txtTipoDeclaracion=" + HttpUtility.UrlEncode(Ratificacion.TipoDeclaracion) + "&oDeclaracion%24txtSecuencia=" + HttpUtility.UrlEncode(Ratificacion.Secuencia) + "&oDeclaracion%24txtDigitoVerificador=" + HttpUtility.UrlEncode(Ratificacion.DigitoVerificador) + "&btnIngresar=Ingresar";
        }
        public static HttpWebRequest BuildPostRatificacionAceptar(CookieContainer Cookies, string ViewState, string ViewStateGenerator, string EventValidation, RatificacionModel Ratificacion)
        {
            return AfipRequestBuilder.DefaultPostRequest(UrisAfip.RatificacionRafIngreso, UrisAfip.RatificacionRafIngreso, Cookies, RafPostAceptar(ViewState, ViewStateGenerator, EventValidation, Ratificacion), false, false);
        }

        static string RafPostAceptar(string ViewState, string ViewStateGenerator, string EventValidation, RatificacionModel Ratificacion)
        {
            // Same body as RafPostIngresar except the final pair, btnEnviar=Aceptar, which tells
            // the server a different button was pressed.
            return "__EVENTTARGET=&__EVENTARGUMENT=&__VIEWSTATE=" + HttpUtility.UrlEncode(ViewState) + "&__VIEWSTATEGENERATOR=" + HttpUtility.UrlEncode(ViewStateGenerator) + "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(EventValidation) + "&oDeclaracion%24txtAnio=" + HttpUtility.UrlEncode(Ratificacion.Anio) + "&oDeclaracion%24txtAduana=" + HttpUtility.UrlEncode(Ratificacion.Aduana) + "&oDeclaracion%24txtTipoDeclaracion=" + HttpUtility.UrlEncode(Ratificacion.TipoDeclaracion) + "&oDeclaracion%24txtSecuencia=" + HttpUtility.UrlEncode(Ratificacion.Secuencia) + "&oDeclaracion%24txtDigitoVerificador=" + HttpUtility.UrlEncode(Ratificacion.DigitoVerificador) + "&btnEnviar=Aceptar";
        }

        internal static HttpWebRequest BuildGetMrafIngreso(CookieContainer Cookies)
        {
            // Takes only cookies and no page state, so it can be the first request of a sequence
            // and supply the hidden fields the later posts need.
            return AfipRequestBuilder.DefaultGetRequest(new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Gen.WebApp/formularios/mgenMarcoPpal.aspx"), new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Raf.WebApp/formularios/mrafIngreso.aspx"), Cookies, true);
        }

        static string RafPostComboEmpresa(string ViewState, string ViewStateGenerator, string EventValidation, string Cuit)
        {
            // __EVENTTARGET=cmbEmpresa makes the server treat the post as the company dropdown's
            // change event rather than a plain submit. Cuit is inserted as passed, so it must hold
            // only URL-safe characters such as digits.
            return "__EVENTTARGET=cmbEmpresa&__EVENTARGUMENT=&__LASTFOCUS=&__VIEWSTATE=" + HttpUtility.UrlEncode(ViewState) + "&__VIEWSTATEGENERATOR=" + HttpUtility.UrlEncode(ViewStateGenerator) + "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(EventValidation) + "&txtSubtitulo=SISTEMA+INFORMATICO+MALVINA&cmbEmpresa=" + Cuit + "&cmdAceptar=Ingresar";
        }

        internal static HttpWebRequest BuildPostComboEmpresa(CookieContainer Cookies, string ViewState, string ViewStateGenerator, string EventValidation, string Cuit)
        {
            return AfipRequestBuilder.DefaultPostRequest(new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Gen.WebApp/formularios/mgenEntradaUsuarioExterno.aspx"), new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Gen.WebApp/formularios/mgenEntradaUsuarioExterno.aspx"), Cookies, RafPostComboEmpresa(ViewState, ViewStateGenerator, EventValidation, Cuit), true, false);
        }
        static string RafPostComboAgente(string ViewState, string ViewStateGenerator, string EventValidation, string Cuit, string TipoAgente)
        {
            // An empty __EVENTTARGET makes this a normal submit through cmdAceptar, carrying both
            // the chosen company and the agent type. Cuit and TipoAgente are inserted without
            // encoding.
            return "__EVENTTARGET=&__EVENTARGUMENT=&__LASTFOCUS=&__VIEWSTATE=" + HttpUtility.UrlEncode(ViewState) + "&__VIEWSTATEGENERATOR=" + HttpUtility.UrlEncode(ViewStateGenerator) + "&__EVENTVALIDATION=" + HttpUtility.UrlEncode(EventValidation) + "&txtSubtitulo=SISTEMA+INFORMATICO+MALVINA&cmbEmpresa="+Cuit+"&cmbTipoAgente="+TipoAgente+"&cmdAceptar=Ingresar";
        }

        internal static HttpWebRequest BuildPostComboAgente(CookieContainer Cookies, string ViewState, string ViewStateGenerator, string EventValidation, string Cuit, string TipoAgente)
        {
            // Differs from BuildPostComboEmpresa only in the body and in the last boolean passed
            // to DefaultPostRequest, which is true here instead of false.
            return AfipRequestBuilder.DefaultPostRequest(new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Gen.WebApp/formularios/mgenEntradaUsuarioExterno.aspx"), new Uri("https://serviciosadu.afip.gob.ar/DIAV2/Raf.Web/Gen.WebApp/formularios/mgenEntradaUsuarioExterno.aspx"), Cookies, RafPostComboAgente(ViewState, ViewStateGenerator, EventValidation, Cuit, TipoAgente), true, true);
        }
    }
}
