/*
 * Holds one row of the DDT list as plain properties, with Estado carried as a
 * WebUtilsListaCampoEstado from the shared web utilities.
 */
using Privenex.Utilidades.General.Entidades.WebUtils;

namespace Privenex.AutomatizadorMaria.Modelo.Listas
{
    /// <summary>Fila de la lista de despachos.</summary>
    public class DespachoLista
    {
        public int ID { get; set; }
        public string IdentificadorPropio { get; set; }
        public string NumeroProvisorio { get; set; }
        public string Destinacion { get; set; }
        public string Despachante { get; set; }
        public string ImpoExpo { get; set; }
        public string CompradorVendedor { get; set; }
        public string Aduana { get; set; }
        public WebUtilsListaCampoEstado Estado { get; set; }
    }
}
