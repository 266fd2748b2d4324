using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json;
using Privenex.JaldeMex.CoreLib.Extensions;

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
            var Credencial = Documento.GetNodesByAttribute("input", "name", true, "token", "sign");
            foreach (var Par in Credencial)
                if (string.IsNullOrWhiteSpace(Par.Value))
                    throw new ScrapLoginException($"El portal no entregó el {Par.Key} de la autorización.");
            Valores.AddRangeOverride(Credencial);
            return JsonConvert.SerializeObject(Credencial);
        }
    }
}
