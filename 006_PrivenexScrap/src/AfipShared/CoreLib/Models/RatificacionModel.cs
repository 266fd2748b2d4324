/*
 * Mutable holder of string fields for login data, declaration parts and results, plus a result
 * status that starts out as pending.
 */
namespace Privenex.Scrap.AfipShared.CoreLib.Models
{
    public class RatificacionModel
    {
        private string empresaCombo;
        public string CuitLogin { get; set; }
        public string EmpresaCombo {
            // Returns CuitDespa until a value is set, and setting null restores that fallback.
            get => empresaCombo ?? CuitDespa;
            set => empresaCombo = value;
        }

        public string TipoAgente { get; set; }
        public string PassLogin { get; set; }
        public string Anio { get; set; }
        public string Aduana { get; set; }
        public string TipoDeclaracion { get; set; }
        public string Secuencia { get; set; }
        public string DigitoVerificador { get; set; }
        public string CuitDespa { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// A new instance reports Control_Inicial_Pendiente until another status is assigned.
        /// </summary>
        public AfipScrapResultType ScrapResult { get; set; } = AfipScrapResultType.Control_Inicial_Pendiente;
        public string CanalAsignado { get; set; }
    }
}
