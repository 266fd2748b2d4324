/*
 * One carátula field and whether the subrégimen requires it, as
 * DespachoUtils.ObtenerCamposSubregimen builds them.
 */
using Privenex.Utilidades.General.Entidades.Enums;

namespace Privenex.Utilidades.General.Entidades.Maria
{
    public class CampoSubRegimen
    {
        public CampoCaratulaMariaEnum Campo { get; set; }
        public bool Obligatorio { get; set; }
    }
}
