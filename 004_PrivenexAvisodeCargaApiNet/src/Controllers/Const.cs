/*
 * Holds the project name as a shared, read-only static string.
 */
namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class Const
    {
        public static readonly string NombreProyecto = "Privenex.AutomatizadorMaria.Web";

    }
}
