namespace Privenex.AutomatizadorMaria.Modelo.AfipModel
{
    /// <summary>Estado de un archivo de despacho subido, como lo devuelve la API.</summary>
    public class EstadoArchivo
    {
        public string Nombre { get; set; }
        public string IEXT { get; set; }
        public string Subregimen { get; set; }
        public string Aduana { get; set; }
        public int? Progreso { get; set; }
        public string DescripcionProgreso { get; set; }
        public string Error { get; set; }
    }

    /// <summary>Conversión de licencia como la devuelve la API.</summary>
    public class ConversionLicenciaApi : Privenex.AutomatizadorMaria.Modelo.Model.ConversionLicencia
    {
    }
}
