using System.Collections.Generic;
using Privenex.AutomatizadorMaria.Modelo.Enum;

namespace Privenex.AutomatizadorMaria.Modelo.Utils
{
    /// <summary>Estados en que el automatizador está trabajando en la validación (muestra avance y no admite otra).</summary>
    public static class EstadosValidacionUtils
    {
        public static List<EstadoValidacionEnum> ObtenerEstadosValidando()
        {
            return new List<EstadoValidacionEnum> { EstadoValidacionEnum.Acciones_Automatizador_Maria_Presentadas, EstadoValidacionEnum.Validando };
        }
    }

    /// <summary>Estados en que el automatizador está trabajando en la oficialización.</summary>
    public static class EstadosOficializacionUtils
    {
        public static List<EstadoOficializacionEnum> ObtenerEstadosOficializando()
        {
            return new List<EstadoOficializacionEnum> { EstadoOficializacionEnum.Acciones_Automatizador_Maria_Presentadas,
                EstadoOficializacionEnum.Oficializando, EstadoOficializacionEnum.Oficializacion_Aceptada };
        }
    }
}
