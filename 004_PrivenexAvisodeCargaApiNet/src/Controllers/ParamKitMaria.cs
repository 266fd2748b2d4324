/*
 * Request bodies for the customs-portal endpoints: declaration lookups, load notices, manifest and
 * package queries, deposit-closure notifications, subaccount and guarantee searches, cancellations
 * and auto-logins. Dates travel as strings and are interpreted by the handling code, not here. The
 * Required marks are checked only through Web API model validation.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Scrap.AfipShared.CoreLib;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class ParamConsultaDespachoOficializado
    {
        [Required] public string despacho { get; set; }
        /// <summary>
        /// Only the dispatch number is required; aduana and cuitDespachante may be left null.
        /// </summary>
        public string aduana { get; set; }
        public string cuitDespachante { get; set; }
    }

    public class ParamconsultaDeclaracionesOficializadas
    {
        [Required] public string FechaDesde { get; set; }
        [Required] public string FechaHasta { get; set; }
        [Required] public string cuitDespachante { get; set; }
        [Required] public string aduana { get; set; }
        /// <summary>
        /// cuitImpoExpo is the only optional filter; the date range, dispatcher and customs office
        /// are all required.
        /// </summary>
        public string cuitImpoExpo { get; set; }
    }

    /// <summary>
    /// Has the same two required fields as ParamGetHistoricoRatificacionDespacho, which is the type
    /// RatificacionDA takes.
    /// </summary>
    public class ParamGetHistoricoRatificacionDespacho_
    {
        [Required] public string CuitDespachante { get; set; }
        [Required] public string Despacho { get; set; }
    }

    public class ParamConsultaAvisosdeCargaActivos
    {
        [Required] public string cuitDespachante { get; set; }
    }

    public class ParamgetConsultaManifiesto
    {
        [Required] public string puerto { get; set; }
        [Required] public string documentoTransporte { get; set; }
        [Required] public string aduana { get; set; }
    }

    public class ParamDelNoficacionCierreIngresoDeposito
    {
        /// <summary>
        /// Not marked Required, so an omitted value binds as 0.
        /// </summary>
        public int generadorid { get; set; }
    }

    /// <summary>
    /// Carries the fields that NotificacionesCierreIngresoDepositoPendiente stores, with email in
    /// place of EmailDestinatario.
    /// </summary>
    public class ParamSetNoficacionCierreIngresoDeposito
    {
        [Required] public string puerto { get; set; }
        [Required] public string documentoTransporte { get; set; }
        [Required] public string aduana { get; set; }
        [Required] public string manifiesto { get; set; }
        [Required] public string cuitDespachante { get; set; }
        [Required] public string email { get; set; }
    }

    public class ParamgetConsultaDeBultos
    {
        /// <summary>
        /// The package query takes the manifest query's three fields plus the manifest number.
        /// </summary>
        [Required] public string manifiesto { get; set; }
        [Required] public string puerto { get; set; }
        [Required] public string documentoTransporte { get; set; }
        [Required] public string aduana { get; set; }
    }

    /// <summary>
    /// Only the customs office, dispatcher, dispatch, date and hour are required; address, notes
    /// and phone may be left out. FechaAviso is text here, while the stored AvisosdeCargaActivos
    /// holds it as a DateTime.
    /// </summary>
    public class ParamAvisoDeCargaEnviar
    {
        [Required] public string Aduana { get; set; }
        [Required] public string CuitDespachante { get; set; }
        [Required] public string despacho { get; set; }
        [Required] public string FechaAviso { get; set; }
        [Required] public string HoraAviso { get; set; }
        public string Calle { get; set; }
        public string NroPuerta { get; set; }
        public string Localidad { get; set; }
        public string Observacion { get; set; }
        public string Telefono { get; set; }
    }

    /// <summary>
    /// RolAutoLogin and ServicioAutoLogin come from the shared AFIP library. Only CuitDespa is
    /// required, so the login fields may arrive in any combination.
    /// </summary>
    public class ParamAutoLoginV2
    {
        [Required] public string CuitDespa { get; set; }
        public string CuitLogin { get; set; }
        public string UserId { get; set; }
        public string Pass { get; set; }
        public string TokenLogin { get; set; }
        public RolAutoLogin Rol { get; set; }
        public ServicioAutoLogin Servicio { get; set; }
    }

    public class ParamLoginMariaDelegado
    {
        [Required] public string cuitDespa { get; set; }
        [Required] public string aduana { get; set; }
    }

    public class ParamAutologinKitRegistro
    {
        [Required] public string cuitDespa { get; set; }
        public string UserId { get; set; }
        public RolAutoLogin Rol { get; set; }
        public ServicioAutoLogin Servicio { get; set; }
    }

    public class ParamAutologinKitDelegado
    {
        [Required] public string cuitDespa { get; set; }
        public ServicioAutoLogin Servicio { get; set; }
    }

    /// <summary>
    /// Three keys are required; the remaining filters, including the date range, are optional.
    /// </summary>
    public class ParamSubCuentaDatos
    {
        [Required] public string AduanaConexion { get; set; }
        [Required] public string AduanaRegistro { get; set; }
        [Required] public string CuitDespachante { get; set; }
        public string CuitImportador { get; set; }
        public string DepConSaldoPendiente { get; set; }
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }
        public string TipoSubCuenta { get; set; }
    }

    public class ParamgetBusquedaGarantias
    {
        [Required] public string aduana { get; set; }
        [Required] public string cuitDespachante { get; set; }
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }
        public string Disponibilidad { get; set; }
        public string cuitImpoExpo { get; set; }
    }

    public class ParamConsultaCancelaciones
    {
        [Required] public string Aduana { get; set; }
        [Required] public string despacho { get; set; }
        /// <summary>
        /// Plain ints, so omitted item and subitem numbers bind as 0.
        /// </summary>
        public int NroItem { get; set; }
        public int NroSubitem { get; set; }
    }
}
