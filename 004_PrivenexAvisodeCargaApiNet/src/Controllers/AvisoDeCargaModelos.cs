/*
 * Row shapes filled from the stored procedures that list load notices, deposit-subaccount queries
 * and pending deposit-closure notifications. Two types extend another by inheritance and add one
 * column each. AvisodeCargaPendiente instead repeats the notice fields on its own and adds the
 * customs office and the approximate expiry.
 */
using System;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>Aviso de carga guardado (sp_AvisosdeCargaActivos).</summary>
    public class AvisosdeCargaActivos
    {
        public string CuitDespachante { get; set; }
        public string despacho { get; set; }
        /// <summary>
        /// The date is typed, while HoraAviso is kept as text; the two are separate fields.
        /// </summary>
        public DateTime FechaAviso { get; set; }
        public string HoraAviso { get; set; }
        public string Calle { get; set; }
        public string NroPuerta { get; set; }
        public string Localidad { get; set; }
        public string Observacion { get; set; }
        public string Telefono { get; set; }
        public string CodigoRta { get; set; }
        /// <summary>
        /// Nullable, unlike FechaAviso, so a row may carry no value here.
        /// </summary>
        public DateTime? FechaConsultaCancelacion { get; set; }
    }

    /// <summary>Aviso de carga guardado (sp_AvisosdeCargaHistorico, sp_AvisosdeRecientementeRealizados).</summary>
    public class AvisodeCargaHistorico : AvisosdeCargaActivos
    {
        /// <summary>
        /// Inherits every field of an active notice and adds only the state text.
        /// </summary>
        public string Estado { get; set; }
    }

    /// <summary>Aviso proximo a vencer (sp_AvisosdeCargaAVencer).</summary>
    public class AvisodeCargaPendiente
    {
        public string CuitDespachante { get; set; }
        public string despacho { get; set; }
        public string Aduana { get; set; }
        public DateTime FechaAviso { get; set; }
        public string HoraAviso { get; set; }
        public string Calle { get; set; }
        public string NroPuerta { get; set; }
        public string Localidad { get; set; }
        public string Observacion { get; set; }
        public string Telefono { get; set; }
        public string CodigoRta { get; set; }
        /// <summary>
        /// Both expiry fields are non-nullable, so every row has to supply them.
        /// </summary>
        public DateTime FechaVtoAprox { get; set; }
        public int MinutosAlVencimientoAprox { get; set; }
    }

    /// <summary>Importador cuyos depositos de subcuenta se consultan (sp_DatosConsultaDepositosSCM_Activos).</summary>
    public class DatosConsultaDepositosSCMActivos
    {
        public long Generadorid { get; set; }
        public string AduanaConexion { get; set; }
        public string AduanaRegistro { get; set; }
        public string CuitDespachante { get; set; }
        public string CuitImportador { get; set; }
        public string DepConSaldoPendiente { get; set; }
        public string TipoSubcuenta { get; set; }
        /// <summary>
        /// Typed as long rather than bool, as Generadorid is.
        /// </summary>
        public long Habilitado { get; set; }
        public DateTime FechaUltimaConsulta { get; set; }
        public string DireccionEmail { get; set; }
    }

    /// <summary>Notificacion de cierre de ingreso a deposito aun no enviada.</summary>
    public class NotificacionesCierreIngresoDepositoPendiente
    {
        public string CuitDespachante { get; set; }
        public string Aduana { get; set; }
        public string Puerto { get; set; }
        public string DocumentoTransporte { get; set; }
        public string Manifiesto { get; set; }
        /// <summary>
        /// Matches the email field of ParamSetNoficacionCierreIngresoDeposito, which carries the
        /// same port, transport document, customs office, manifest and dispatcher CUIT.
        /// </summary>
        public string EmailDestinatario { get; set; }
    }

    public class NotificacionesCierreIngresoDepositoTodas : NotificacionesCierreIngresoDepositoPendiente
    {
        /// <summary>
        /// Adds the row key as an int, the same type as generadorid in
        /// ParamDelNoficacionCierreIngresoDeposito.
        /// </summary>
        public int generadorid { get; set; }
    }
}
