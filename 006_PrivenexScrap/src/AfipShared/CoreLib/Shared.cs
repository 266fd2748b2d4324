using System.Net;
using HtmlAgilityPack;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.WebService.Enums;

namespace Privenex.Scrap.AfipShared.CoreLib
{
    public static class Shared
    {
        /// <summary>
        /// Ejecuta el pedido y carga la página que responde, también la de un error HTTP (el portal
        /// informa ahí, p. ej. "Página inexistente"); las cookies de la respuesta quedan en Cookies.
        /// </summary>
        public static HtmlDocument GetHtml(HttpWebRequest Pedido, CookieContainer Cookies, string Origen)
        {
            HttpWebResponse Respuesta;
            try
            {
                Respuesta = (HttpWebResponse)Pedido.GetResponse();
            }
            catch (WebException Ex) when (Ex.Response is HttpWebResponse RespuestaError)
            {
                LogsUtils.Loguear($"{Origen}: HTTP {(int)RespuestaError.StatusCode} de {Pedido.RequestUri}", TipoLogEnum.WARNING);
                Respuesta = RespuestaError;
            }
            using (Respuesta)
            using (var Flujo = Respuesta.GetResponseStream())
            {
                var Documento = new HtmlDocument();
                Documento.Load(Flujo);
                if (Cookies != null && !ReferenceEquals(Cookies, Pedido.CookieContainer))
                    Cookies.Add(Respuesta.Cookies);
                return Documento;
            }
        }
    }
}
