using System.Configuration;

namespace Privenex.Utilidades.General
{
    /// <summary>Lee la configuración de la aplicación (appSettings).</summary>
    public static class ConfiguracionUtils
    {
        /// <summary>Proyecto que consulta la configuración; viaja en la identificación de la aplicación.</summary>
        public static string ProyectoOrigen { get; set; }

        /// <summary>URL base (terminada en '/') del servicio de login y configuración (setting UrlLogin).</summary>
        public static string ObtenerUrlLogin(bool Seguro)
        {
            string url = ObtenerValor("UrlLogin");
            return url != null && !url.EndsWith("/") ? url + "/" : url;
        }

        /// <summary>Valor de la clave; si falta, el valor por defecto, o una excepción cuando es obligatoria.</summary>
        public static string ObtenerValor(string Clave, string ValorPorDefecto = null, bool Obligatorio = false)
        {
            string valor = ConfigurationManager.AppSettings[Clave];
            if (valor == null && Obligatorio && ValorPorDefecto == null)
                throw new ConfigurationErrorsException("Falta la clave de configuración " + Clave);
            return valor ?? ValorPorDefecto;
        }
    }
}
