using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace Privenex.JaldeMex.CoreLib.Extensions
{
    public static class Extensiones
    {
        /// <summary>
        /// Valor del atributo "value" de cada nodo Tag cuyo Atributo es uno de Nombres, por nombre;
        /// con IncluirFaltantes, los nombres sin nodo vienen con valor vacío.
        /// </summary>
        public static Dictionary<string, string> GetNodesByAttribute(this HtmlDocument Documento, string Tag, string Atributo, bool IncluirFaltantes, params string[] Nombres)
        {
            var Valores = new Dictionary<string, string>();
            foreach (string Nombre in Nombres)
            {
                HtmlNode Nodo = Documento.DocumentNode.Descendants(Tag).FirstOrDefault(N => N.GetAttributeValue(Atributo, null) == Nombre);
                if (Nodo != null)
                    Valores[Nombre] = HtmlEntity.DeEntitize(Nodo.GetAttributeValue("value", string.Empty));
                else if (IncluirFaltantes)
                    Valores[Nombre] = string.Empty;
            }
            return Valores;
        }

        /// <summary>Agrega los pares de Origen, reemplazando los valores de las claves que ya existen.</summary>
        public static void AddRangeOverride<TKey, TValue>(this IDictionary<TKey, TValue> Destino, IDictionary<TKey, TValue> Origen)
        {
            foreach (var Par in Origen)
                Destino[Par.Key] = Par.Value;
        }

        public static string ToJson(this object Objeto)
        {
            return JsonConvert.SerializeObject(Objeto);
        }
    }
}
