/*
 * Records which steps of a multi-step check succeeded, along with the dropdown options read along
 * the way and free-text remarks. WasSuccessful folds the step flags into a single verdict.
 */
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using HtmlAgilityPack;
using System.Collections.Generic;

namespace Privenex.Scrap.Ratificacion.CoreApp
{
    public class CanRatificarResult
    {
        public bool FoundSession { get; set; }
        public bool WasAbleToRetrieveApp { get; set; }
        public bool WasAbleToPostComboEmpresa { get; set; }
        public bool WasAbleToPostComboAgente { get; set; }
        public bool RequiresPostComboAgente { get; set; } = false;
        
        /// <summary>
        /// The session, app and company-combo steps must all pass. The agent-combo flag counts only
        /// when RequiresPostComboAgente is set. For example, three passes with a failed agent post
        /// give true unless the agent post is required.
        /// </summary>
        public bool WasSuccessful
        {
            get
            {
                bool result = FoundSession && WasAbleToRetrieveApp && WasAbleToPostComboEmpresa;

                if (RequiresPostComboAgente)
                {
                    result = result && WasAbleToPostComboAgente;
                }

                return result;
            }
        }
        public Dictionary<string, string> ComboEmpresaValues { get; set; }
        public Dictionary<string, string> ComboAgenteValues { get; set; }
        public string Remarks { get; set; }
    }
}
