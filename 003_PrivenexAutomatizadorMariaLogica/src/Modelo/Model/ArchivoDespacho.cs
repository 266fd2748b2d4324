using System;

namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>Archivo de despacho subido por un usuario; el automatizador lo procesa e informa su progreso.</summary>
    public class ArchivoDespacho
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string IEXT { get; set; }
        public string Subregimen { get; set; }
        public string CuitDespachante { get; set; }
        public string CuitImpoExpo { get; set; }
        public string Aduana { get; set; }
        public string Hash { get; set; }
        public string UserId { get; set; }
        public DateTime FechaCreado { get; set; }
        public int? Progreso { get; set; }
        public string DescripcionProgreso { get; set; }
        public string Error { get; set; }
    }

    /// <summary>Proceso de un terminal del automatizador sobre un archivo de despacho.</summary>
    public class ProcesoArchivoDespacho
    {
        public int ID { get; set; }
        public int Terminal { get; set; }
        public int EstadoProcesoArchivoDespachoID { get; set; }
    }
}
