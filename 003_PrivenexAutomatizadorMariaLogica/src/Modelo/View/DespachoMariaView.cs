/*
 * Holds what the dispatch detail screen and the validation progress response hand back: the
 * header, each family of item-level rows, per-item summary rows, recent notifications, the pending
 * MARIA window and progress counters. These classes only carry data; filling them and deciding
 * validity happen in the code that uses them.
 */
using System.Collections.Generic;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;

namespace Privenex.AutomatizadorMaria.Modelo.View
{
    /// <summary>Despacho completo para la pantalla de detalle: carátula, ítems y datos asociados, validez y avance.</summary>
    public class DespachoMariaView
    {
        public AutomatizadorMaria_DDT DDT { get; set; }
        public List<AutomatizadorMaria_ART> ART { get; set; }
        public List<AutomatizadorMaria_CPL> CPL { get; set; }
        public List<AutomatizadorMaria_BUL> BUL { get; set; }
        public List<AutomatizadorMaria_DVD> DVD { get; set; }
        public List<AutomatizadorMaria_DVD> Facturas { get; set; }
        public List<AutomatizadorMaria_TRC> TRC { get; set; }
        /// <summary>
        /// These two lists start empty, while the row lists above default to null.
        /// </summary>
        public List<Items_DatosAsociadosView> ItemsDatosAsociados { get; set; } = new List<Items_DatosAsociadosView>();
        public List<NotificacionMariaView> UltimasNotificaciones { get; set; } = new List<NotificacionMariaView>();
        public VentanaMariaEvents VentanaMaria { get; set; }
        /// <summary>
        /// CaratulaValida defaults to false, but MontosValidos and ItemsValidos default to true, so
        /// a view nobody has touched reports amounts and items as valid and only the header as
        /// invalid.
        /// </summary>
        public bool CaratulaValida { get; set; }
        public bool MontosValidos { get; set; } = true;
        public bool ItemsValidos { get; set; } = true;
        /// <summary>
        /// Computed from ART on every read, giving 0 when ART is null, and it cannot be set; for
        /// example, three ART rows give 3.
        /// </summary>
        public int CantidadItems { get { return ART == null ? 0 : ART.Count; } }
        public int MinutosRestantes { get; set; }
        public int PorcentajeProgreso { get; set; }
        public int? ItemActual { get; set; }
        public string DescripcionProgreso { get; set; }
        public string Coordinador_URL { get; set; }
        public int? Coordinador_SegundosRestantes { get; set; }
    }

    /// <summary>Fila de ítem de la pantalla de detalle, con sus ventajas e información adicional.</summary>
    public class Items_DatosAsociadosView
    {
        public int AutomatizadorMaria_ARTID { get; set; }
        public int NroItem { get; set; }
        public string Lista { get; set; }
        public string Origen { get; set; }
        public string Posicion { get; set; }
        public string Procedencia { get; set; }
        public List<string> Ventajas { get; set; }
        public List<AutomatizadorMaria_CPL> InformacionAdicional { get; set; }
    }

    /// <summary>Avance de una validación en curso y la ventana de MARIA pendiente.</summary>
    public class EstadoValidacionApi
    {
        public VentanaMariaEvents VentanaMaria { get; set; }
        public int? ItemActual { get; set; }
        public int PorcentajeProgreso { get; set; }
        public string DescripcionProgreso { get; set; }
        /// <summary>
        /// Unlike DespachoMariaView, the item count here is a plain settable value, filled in by
        /// whoever builds the response.
        /// </summary>
        public int CantidadItems { get; set; }
        public int MinutosRestantes { get; set; }
    }
}
