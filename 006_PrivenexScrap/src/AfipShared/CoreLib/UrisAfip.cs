using System;

namespace Privenex.Scrap.AfipShared.CoreLib
{
    /// <summary>Direcciones del portal de servicios aduaneros de AFIP.</summary>
    public static class UrisAfip
    {
        const string Portal = "https://serviciosadu.afip.gob.ar/DIAV2/";

        public static Uri RatificacionRafIngreso => new Uri(Portal + "Raf.Web/Raf.WebApp/formularios/mrafIngreso.aspx");

        public static Uri PortalCfIndexCompat => new Uri(Portal + "Raf.Web/PortalCf/indexCompat.aspx");

        /// <summary>Página del portal que autoriza la ratificación del CUIT y entrega su token y sign.</summary>
        public static Uri PortalCfRatificacionAuth(string Cuit) => new Uri(Portal + "Raf.Web/PortalCf/ratificacionAuth.aspx?cuit=" + Uri.EscapeDataString(Cuit));

        /// <summary>Entrada del servicio (controlador, p. ej. "Raf.Web") con el token y sign de AFIP.</summary>
        public static Uri MgenEntradaV2(string Controller) => new Uri(Portal + Controller + "/Gen.WebApp/formularios/mgenEntrada.aspx");
    }
}
