using System.Collections.Generic;

namespace Privenex.AutomatizadorMaria.Modelo.Auxiliar
{
    /// <summary>Resultado de procesar un archivo de despacho subido: el ID guardado o sus errores.</summary>
    public class ResultadoProcesamientoArchivoDespacho
    {
        public string NombreArchivo { get; set; }
        public int ArchivoID { get; set; }
        public List<ErrorResultadoProcesamientoArchivoDespacho> Errores { get; set; } = new List<ErrorResultadoProcesamientoArchivoDespacho>();
    }

    public class ErrorResultadoProcesamientoArchivoDespacho
    {
        public int Codigo { get; set; }
        public string Descripcion { get; set; }
    }
}
