using System.Net.Http;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public static class LUtils
    {
        /// <summary>
        /// "endpoint - [usuario] - detalle", con el usuario del encabezado "Authorization: Bearer
        /// token:usuario"; un pedido sin ese encabezado se registra con "-".
        /// </summary>
        public static string CampoMensajeLog(HttpRequestMessage rs, string Detalle)
        {
            string endpoint = rs.RequestUri.LocalPath;
            string[] partes = rs.Headers.Authorization?.Parameter?.Split(':');
            string usuario = partes != null && partes.Length > 1 ? partes[1] : "-";
            return endpoint + " - [" + usuario + "] - " + Detalle;
        }
    }
}
