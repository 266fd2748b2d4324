/*
 * Data sent to a web service: the machine name with the application's name, project and solution,
 * plus a name and value pair for one configuration setting.
 */
namespace Privenex.Utilidades.General.Entidades.WebService
{
    public class IdentificacionAplicacionWS
    {
        public string Equipo { get; set; }
        public AplicacionWS Aplicacion { get; set; }
    }

    public class AplicacionWS
    {
        public string Nombre { get; set; }
        public string Proyecto { get; set; }
        public string Solucion { get; set; }
    }

    public class ConfiguracionAplicacionWS
    {
        public string Nombre { get; set; }
        public string Valor { get; set; }
    }
}
