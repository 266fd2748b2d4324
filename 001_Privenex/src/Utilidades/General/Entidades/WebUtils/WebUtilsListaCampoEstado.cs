namespace Privenex.Utilidades.General.Entidades.WebUtils
{
    /// <summary>Celda de estado de una grilla web: texto, ícono, colores y barra de progreso.</summary>
    public class WebUtilsListaCampoEstado
    {
        public int ID { get; set; }
        public string Texto { get; set; }
        public string IconoFontAwesome { get; set; }
        public string ColorHexadecimalTexto { get; set; }
        public string ColorHexadecimalIcono { get; set; }
        public double BarraProgreso_Porcentaje { get; set; }
        public string BarraProgreso_Texto { get; set; }
    }
}
