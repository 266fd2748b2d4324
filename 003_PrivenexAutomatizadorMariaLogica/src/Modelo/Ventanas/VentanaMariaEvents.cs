/*
 * Models the MARIA windows carried inside an automator event. There is one subclass per window
 * kind, and each adds the fields its kind needs to the shared window id, dispatch, title and
 * buttons. DocumentoPresentar is the per-item row that the document windows list. Three kinds
 * (documents, manifest packages and PAC certification) each have an _Error twin with exactly the
 * same fields.
 */
using System.Collections.Generic;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo.Model;

namespace Privenex.AutomatizadorMaria.Modelo.Ventanas
{
    /// <summary>Ventana de MARIA que el automatizador encontró y envía en un evento para que el usuario la responda.</summary>
    public class VentanaMariaEvents
    {
        public int VentanaMariaID { get; set; }
        public int DespachoID { get; set; }
        /// <summary>
        /// Despacho and DespachoID are set separately, and nothing here keeps them in step.
        /// </summary>
        public AutomatizadorMaria_DDT Despacho { get; set; }
        public string Titulo { get; set; }
        /// <summary>
        /// Starts as an empty list, so a window read without buttons has zero entries rather than
        /// null.
        /// </summary>
        public List<BotonVentanaMariaEvents> BotonesVentanaMaria { get; set; } = new List<BotonVentanaMariaEvents>();
    }

    public class BotonVentanaMariaEvents
    {
        public string Nombre { get; set; }
    }

    public class VentanaMaria_InputBox : VentanaMariaEvents
    {
        public string Texto { get; set; }
    }

    public class VentanaMaria_ListView : VentanaMariaEvents
    {
        public List<string> Opciones { get; set; } = new List<string>();
    }

    public class VentanaMaria_MessageBox : VentanaMariaEvents
    {
        public string Mensaje { get; set; }
    }

    /// <summary>Documento que MARIA pide presentar para un ítem.</summary>
    public class DocumentoPresentar
    {
        public int ID { get; set; }
        public int NroItem { get; set; }
        public string CodigoDocumento { get; set; }
        public string DescripcionDocumento { get; set; }
        public string Tag { get; set; }
    }

    public class VentanaMaria_Documentos : VentanaMariaEvents
    {
        /// <summary>
        /// DocumentosPresentar starts empty, but DocumentosCargados has no initializer and stays
        /// null until something assigns it, so code reading these windows has to handle both.
        /// </summary>
        public List<DocumentoPresentar> DocumentosPresentar { get; set; } = new List<DocumentoPresentar>();
        public List<AutomatizadorMaria_DVD> DocumentosCargados { get; set; }
    }

    public class VentanaMaria_Documentos_Error : VentanaMariaEvents
    {
        public List<DocumentoPresentar> DocumentosPresentar { get; set; } = new List<DocumentoPresentar>();
        public List<AutomatizadorMaria_DVD> DocumentosCargados { get; set; }
    }

    public class VentanaMaria_Manifiesto_Bultos : VentanaMariaEvents
    {
        public string CodigoPuertoAeropuerto { get; set; }
        public string ValorDocumentoTransporte { get; set; }
        public string PresenciaDocumentoTransporte { get; set; }
    }

    public class VentanaMaria_Manifiesto_Bultos_Error : VentanaMariaEvents
    {
        public string CodigoPuertoAeropuerto { get; set; }
        public string ValorDocumentoTransporte { get; set; }
        public string PresenciaDocumentoTransporte { get; set; }
    }

    public class VentanaMaria_Certificacion_Pac : VentanaMariaEvents
    {
        /// <summary>
        /// There is no initializer here either, so Items is null until assigned.
        /// </summary>
        public List<AutomatizadorMaria_ART> Items { get; set; }
    }

    public class VentanaMaria_Certificacion_Pac_Error : VentanaMariaEvents
    {
        public List<AutomatizadorMaria_ART> Items { get; set; }
    }
}
