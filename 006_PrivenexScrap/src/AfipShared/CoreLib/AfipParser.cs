using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace Privenex.Scrap.AfipShared.CoreLib
{
    public static class AfipParser
    {
        /// <summary>
        /// Toma el token y el sign del formulario de autorización del portal, los guarda en Valores
        /// y los devuelve como JSON; sin ellos el portal no autorizó la entrada.
        /// </summary>
        public static string GetTokenSignJson(HtmlDocument Documento, Dictionary<string, string> Valores)
        {
            var Credencial = new Dictionary<string, string>();
            foreach (var Nombre in new[] { "token", "sign" })
            {
                var Valor = Documento.DocumentNode.Descendants("input").FirstOrDefault(N => N.GetAttributeValue("name", null) == Nombre)?.GetAttributeValue("value", null);
                if (string.IsNullOrWhiteSpace(Valor))
                    throw new ScrapLoginException($"El portal no entregó el {Nombre} de la autorización.");
                Credencial[Nombre] = HtmlEntity.DeEntitize(Valor);
            }
            foreach (var Par in Credencial)
                Valores[Par.Key] = Par.Value;
            return JsonConvert.SerializeObject(Credencial);
        }
    }
}
