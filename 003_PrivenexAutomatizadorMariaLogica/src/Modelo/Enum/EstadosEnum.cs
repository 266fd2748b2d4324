namespace Privenex.AutomatizadorMaria.Modelo.Enum
{
    /// <summary>Estado de validación de un despacho (columna AutomatizadorMaria_DDT.EstadoValidacionID; mismos valores que Enumerados.EstadoValidacion).</summary>
    public enum EstadoValidacionEnum
    {
        Acciones_Automatizador_Maria_Presentadas = 1,
        Validando = 2,
        Validado = 3,
        /// <summary>MARIA hizo una pregunta y se espera la respuesta del usuario.</summary>
        Consultando_Maria = 4,
        Error_Validacion = 5,
        Cancelando = 6
    }

    /// <summary>Estado de oficialización (columna AutomatizadorMaria_DDT.EstadoOficializacionID; mismos valores que Enumerados.EstadoOficializacion).</summary>
    public enum EstadoOficializacionEnum
    {
        Acciones_Automatizador_Maria_Presentadas = 1,
        Oficializando = 2,
        Oficializacion_Aceptada = 3,
        Consultando_Maria = 4,
        Error_Oficializacion = 5,
        Oficializado = 6
    }

    /// <summary>Acción registrada en HistorialAcciones.</summary>
    public enum AccionEnum
    {
        Validando = 1
    }
}
