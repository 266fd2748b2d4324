/*
 * Request and response shapes for taxpayer lookups and for AFIP invoices loaded by CUIT.
 * RtaConsultaConstancia keeps every field as text. AfipScrapComprobante types its numbers and
 * amounts as nullable, so any of them can be absent.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class ParamConsultaSVMC
    {
        /// <summary>
        /// Only the CUIT is required; CodigoVerificador may be omitted, and nothing in this class
        /// compares it against the hash.
        /// </summary>
        [Required] public string CuitConsulta { get; set; }
        /// <summary>SHA-256 (hex, minusculas) de CuitConsulta.</summary>
        public string CodigoVerificador { get; set; }
    }

    public class ParamConsultaConstancia
    {
        /// <summary>
        /// Required, but typed as a string, so any format passes model validation.
        /// </summary>
        [Required] public string idPersona { get; set; }
    }

    public class RtaConsultaConstancia
    {
        public string IdPersonaRta { get; set; }
        public string Apellido { get; set; }
        public string Nombres { get; set; }
        public string RazonSocial { get; set; }
        public string Caracterizacion { get; set; }
        public string TipoClave { get; set; }
        public string EstadoClave { get; set; }
        public string TipoDomicilio { get; set; }
        public string Direccion { get; set; }
        public string CodPostal { get; set; }
        public string Localidad { get; set; }
        public string IdProvincia { get; set; }
        public string DescripcionProvincia { get; set; }
        public string DatoAdicional { get; set; }
        public string ImpuestoIVA { get; set; }
        public string ImpuestoIVAEXENTO { get; set; }
        public string ImpuestoMONOTRIBUTO { get; set; }
    }

    /// <summary>Comprobante de AFIP obtenido por scraping (sp_Load_AfipScrap_Comprobantes_By_Cuit).</summary>
    public class AfipScrapComprobante
    {
        /// <summary>
        /// GeneradorId is the only non-nullable column; every other value may be null.
        /// </summary>
        public int GeneradorId { get; set; }
        public decimal? IdConsulta { get; set; }
        /// <summary>
        /// CuitConsulta is a decimal here, while ParamConsultaSVMC carries it as a string.
        /// </summary>
        public decimal? CuitConsulta { get; set; }
        /// <summary>
        /// The date arrives as text, not as a DateTime.
        /// </summary>
        public string Fecha { get; set; }
        public int? Tipo { get; set; }
        public string N1 { get; set; }
        public int? PuntoVenta { get; set; }
        public int? NumeroDesde { get; set; }
        public int? NumeroHasta { get; set; }
        public string N2 { get; set; }
        public string N3 { get; set; }
        public string CodigoAutorizacion { get; set; }
        public string N4 { get; set; }
        public int? TipoDocumentoEmisor { get; set; }
        /// <summary>
        /// A long, because an 11-digit number such as a CUIT exceeds the int maximum of
        /// 2,147,483,647.
        /// </summary>
        public long? NumeroDocumentoEmisor { get; set; }
        public string DenominacionReceptor { get; set; }
        public int? TipoCambio { get; set; }
        public string Moneda { get; set; }
        /// <summary>
        /// Amounts use decimal rather than double, which keeps their cents exact.
        /// </summary>
        public decimal? ImporteNetoGravado { get; set; }
        public string N5 { get; set; }
        public decimal? ImporteNetoNoGravado { get; set; }
        public string N6 { get; set; }
        public decimal? ImporteExento { get; set; }
        public string N7 { get; set; }
        public decimal? OtrosTributos { get; set; }
        public string N8 { get; set; }
        public decimal? ImporteIVA { get; set; }
        public string N9 { get; set; }
        public decimal? ImporteOp { get; set; }
        public string N10 { get; set; }
    }
}
