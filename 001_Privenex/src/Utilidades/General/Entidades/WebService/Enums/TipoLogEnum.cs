/*
 * Log levels; Error is an alias of ERROR with the same value.
 */
namespace Privenex.Utilidades.General.Entidades.WebService.Enums
{
    public enum TipoLogEnum
    {
        INFO,
        WARNING,
        ERROR,
        Error = ERROR
    }
}
