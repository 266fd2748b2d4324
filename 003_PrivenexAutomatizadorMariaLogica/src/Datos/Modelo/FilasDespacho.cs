using System;

namespace Privenex.AutomatizadorMaria.Datos.Modelo
{
    /// <summary>Bulto (BUL) de un despacho.</summary>
    public class AutomatizadorMaria_BUL
    {
        public int ID { get; set; }
    }

    /// <summary>Cuenta de terceros (TRC) de un despacho.</summary>
    public class AutomatizadorMaria_TRC
    {
        public int ID { get; set; }
    }

    /// <summary>Documento (DVD) cargado en un despacho.</summary>
    public class AutomatizadorMaria_DVD
    {
        public int ID { get; set; }
        public string CDVDDOC { get; set; }
        public string CDVDPRSDOC { get; set; }
    }

    /// <summary>Datos del importador/exportador (IEXTS) de un despacho.</summary>
    public class AutomatizadorMaria_IEXTS
    {
        public string REF { get; set; }
    }

    /// <summary>Ventaja (SRG) de un ítem.</summary>
    public class AutomatizadorMaria_SRG
    {
        public string NART { get; set; }
        public string CSRG { get; set; }
    }

    /// <summary>Documento que el proveedor debe presentar para un ítem del despacho.</summary>
    public class Despacho_Documento
    {
        public int ID { get; set; }
        public string NARTTEXT { get; set; }
        public string DOCUMENTO { get; set; }
        public string DESCRIPT { get; set; }
        public string TAG { get; set; }
    }

    /// <summary>Proceso de un terminal del automatizador sobre un despacho.</summary>
    public class ProcesoDespacho
    {
        public int ID { get; set; }
        public int Terminal { get; set; }
    }

    /// <summary>Estado de un terminal del automatizador: su coordinador y la sesión de MARIA.</summary>
    public class Simstatus
    {
        public string Coordinador_URL { get; set; }
        public int? Coordinador_SegundosRestantesSesion { get; set; }
    }

    /// <summary>Notificación de MARIA a un despachante o importador/exportador.</summary>
    public class NotificacionMaria
    {
        public DateTime Fecha { get; set; }
        public string Asunto { get; set; }
        public string Mensaje { get; set; }

        public NotificacionMariaView ToView()
        {
            return new NotificacionMariaView { Fecha = Fecha, Asunto = Asunto, Mensaje = Mensaje };
        }
    }

    /// <summary>Notificación como se muestra en el detalle del despacho.</summary>
    public class NotificacionMariaView
    {
        public DateTime Fecha { get; set; }
        public string Asunto { get; set; }
        public string Mensaje { get; set; }
    }
}
