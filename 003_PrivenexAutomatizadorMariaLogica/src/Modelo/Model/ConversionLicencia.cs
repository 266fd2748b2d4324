namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>Pedido de conversión de licencia de un despacho.</summary>
    public class ConversionLicencia
    {
        public int ID { get; set; }
        public int? AutomatizadorMaria_DDTID { get; set; }
        public string CuitDespachante { get; set; }
        public string NroDespacho { get; set; }
        public string Subregimen { get; set; }
        public int EstadoConversionLicenciaID { get; set; }
        /// <summary>Descripción del estado (tabla EstadoConversionLicencia).</summary>
        public string EstadoConversionLicencia { get; set; }
        public string Error { get; set; }
        public int? Progreso { get; set; }
        public string DescripcionProgreso { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>Perfil de respuestas a ventanas de MARIA de un usuario.</summary>
    public class PerfilVentanasMaria
    {
        public int ID { get; set; }
        public string Nombre { get; set; }
        public string UserId { get; set; }
    }
}
