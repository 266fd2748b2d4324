namespace Privenex.AutomatizadorMaria.Modelo.Enumerados
{
    /// <summary>Estados de validación que pone la API (mismos valores que Enum.EstadoValidacionEnum): cancelar pide al automatizador que cancele.</summary>
    public enum EstadoValidacion
    {
        ValidacionCancelada = 6
    }

    /// <summary>Estados de oficialización que pone la API (continúa Enum.EstadoOficializacionEnum).</summary>
    public enum EstadoOficializacion
    {
        OficializacionCancelada = 7
    }

    /// <summary>Estado de un proceso de archivo de despacho (ProcesoArchivoDespacho.EstadoProcesoArchivoDespachoID).</summary>
    public enum EstadoProcesoArchivoDespacho
    {
        EnCola = 1,
        Procesando = 2
    }

    /// <summary>Estado de una conversión de licencia (tabla EstadoConversionLicencia).</summary>
    public enum EstadoConversionLicencia
    {
        ConversionPendiente = 1
    }
}
