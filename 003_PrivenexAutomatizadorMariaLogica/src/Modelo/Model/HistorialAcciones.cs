using System;

namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>Acción del automatizador sobre un despacho (validar, oficializar) con su avance.</summary>
    public class HistorialAcciones
    {
        public int AccionID { get; set; }
        public int AutomatizadorMaria_DDTID { get; set; }
        public DateTime FechaInicio { get; set; }
        public string UserId { get; set; }
        public int? TipoValidacionID { get; set; }
        public int? ItemActual { get; set; }
        /// <summary>Porcentaje de avance como lo informa el automatizador (texto, puede no ser numérico).</summary>
        public string Progreso { get; set; } = "0";
        public string DescripcionProgreso { get; set; }
    }
}
