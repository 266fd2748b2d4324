/*
 * Request and response shapes for the ratification endpoints and for AFIP session handling. The
 * two history queries feed RatificacionDA. The two result types are built through constructors and
 * serialized with Json.NET.
 */
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.Ratificacion.CoreApp;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class ParamGetHistoricoRatificacionDespachosPorFecha
    {
        [Required] public string CuitDespachante { get; set; }
        /// <summary>yyyy-MM-dd, dd/MM/yyyy o yyyyMMdd; FechaHasta incluye todo ese dia.</summary>
        [Required] public string FechaDesde { get; set; }
        /// <summary>
        /// Parsed with the same three formats as FechaDesde; a value that cannot be parsed makes
        /// the lookup return null instead of a list.
        /// </summary>
        [Required] public string FechaHasta { get; set; }
    }

    public class ParamGetHistoricoRatificacionDespacho
    {
        [Required] public string CuitDespachante { get; set; }
        /// <summary>Numero completo: Anio + Aduana + TipoDeclaracion + Secuencia + DigitoVerificador.</summary>
        [Required] public string Despacho { get; set; }
    }

    public class ParamGetSessionInfo
    {
        [Required] public string Cuit { get; set; }
    }

    public class ParamGetApp
    {
        [Required] public string Cuit { get; set; }
        [Required] public string NombreAplicacion { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// Defaults to true, so a body that leaves it out still holds true after binding.
        /// </summary>
        public bool KillOnFail { get; set; } = true;
    }

    public class ParamListSessions
    {
        public string Id { get; set; }
    }

    public class ParamRemoveSession
    {
        public string Id { get; set; }
        public string CuitLogin { get; set; }
    }

    public class ParamLoginAFIP
    {
        [Required] public string Cuit { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
        public string Captcha { get; set; }

        /// <summary>
        /// Only Cuit and Captcha are printed; Password and Token are left out of the text.
        /// </summary>
        public override string ToString()
        {
            return "Cuit:" + Cuit + " Captcha:" + Captcha;
        }
    }

    public class ResultadoCanRatificarDespacho
    {
        /// <summary>
        /// Each constructor requires every value, and there is no parameterless one.
        /// </summary>
        public ResultadoCanRatificarDespacho(string ResultMessage, AfipScrapResultType ScrapResult, CanRatificarResult Result)
        {
            this.ResultMessage = ResultMessage;
            this.ScrapResult = ScrapResult;
            this.Result = Result;
        }

        public string ResultMessage { get; set; }
        /// <summary>
        /// StringEnumConverter writes ScrapResult as its name rather than its number; Result has no
        /// converter attribute here.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AfipScrapResultType ScrapResult { get; set; }
        public CanRatificarResult Result { get; set; }
    }

    public class ResultadoTryRatificarDespacho
    {
        public ResultadoTryRatificarDespacho(string ResultMessage, AfipScrapResultType ScrapResult)
        {
            this.ResultMessage = ResultMessage;
            this.ScrapResult = ScrapResult;
        }

        public string ResultMessage { get; set; }
        /// <summary>
        /// ScrapResult follows the same naming rule as in ResultadoCanRatificarDespacho.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public AfipScrapResultType ScrapResult { get; set; }
    }
}
