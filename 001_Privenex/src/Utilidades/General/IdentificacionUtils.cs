/*
 * Builds the identity from Environment.MachineName and ConfiguracionUtils.ProyectoOrigen. Nombre
 * and Solucion stay null, and Proyecto is null until ProyectoOrigen has been set.
 */
using System;
using Privenex.Utilidades.General.Entidades.WebService;

namespace Privenex.Utilidades.General
{
    public static class IdentificacionUtils
    {
        /// <summary>Identifica a esta aplicación ante el servicio de configuración.</summary>
        public static IdentificacionAplicacionWS ObtenerIdentificacion()
        {
            return new IdentificacionAplicacionWS
            {
                Equipo = Environment.MachineName,
                Aplicacion = new AplicacionWS { Proyecto = ConfiguracionUtils.ProyectoOrigen }
            };
        }
    }
}
