/*
 * Writes one log4net entry. The logger is named after Proyecto, else
 * ConfiguracionUtils.ProyectoOrigen, else Privenex. ERROR logs as Error, WARNING as Warn, and INFO
 * as Info.
 */
using System;
using System.Linq;
using log4net;
using Privenex.Util.Log;
using Privenex.Utilidades.General.Entidades.WebService.Enums;

namespace Privenex.Utilidades.General
{
    public static class LogsUtils
    {
        /// <summary>Escribe el mensaje, con su detalle y excepción, en el log de la aplicación.</summary>
        public static void Loguear(string Mensaje, TipoLogEnum Tipo, string Detalle = null, string Usuario = null, string Proyecto = null,
            string Clase = null, string Metodo = null, string Equipo = null, Exception exception = null)
        {
            ILog log = MyLog.getLog(Proyecto ?? ConfiguracionUtils.ProyectoOrigen ?? "Privenex");
            // Null or empty fields are dropped before joining: Mensaje "Fallo", Metodo "Subir" and
            // the rest null give "Fallo | Subir".
            string texto = string.Join(" | ", new[] { Mensaje, Detalle, Usuario, Clase, Metodo, Equipo }.Where(t => !string.IsNullOrEmpty(t)));
            switch (Tipo)
            {
                case TipoLogEnum.ERROR: log.Error(texto, exception); break;
                case TipoLogEnum.WARNING: log.Warn(texto, exception); break;
                default: log.Info(texto, exception); break;
            }
        }
    }
}
