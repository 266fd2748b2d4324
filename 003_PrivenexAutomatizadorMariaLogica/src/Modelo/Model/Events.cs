using System;

namespace Privenex.AutomatizadorMaria.Modelo.Model
{
    /// <summary>
    /// Evento entre un terminal del automatizador y esta instalación. Mensaje es JSON: {"Tipo": ..., "Ventana": {...}},
    /// Tipo "Cancelar" o el nombre de la ventana de MARIA que lleva.
    /// </summary>
    public class Events
    {
        public int ID { get; set; }
        public int ProcesoID { get; set; }
        public int Source { get; set; }
        public int Destination { get; set; }
        public string Mensaje { get; set; }
        public DateTime Fecha { get; set; }
    }
}
