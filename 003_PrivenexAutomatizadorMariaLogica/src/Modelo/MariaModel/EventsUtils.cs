using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Privenex.AutomatizadorMaria.Modelo.MariaModel.Eventos;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;

namespace Privenex.AutomatizadorMaria.Modelo.MariaModel
{
    /// <summary>Lectura y armado de los eventos entre los terminales del automatizador y esta instalación.</summary>
    public static class EventsUtils
    {
        public static Evento ParsearEvents(Events Events)
        {
            JObject Mensaje = JObject.Parse(Events.Mensaje);
            return new Evento
            {
                ID = Events.ID,
                Source = Events.Source,
                Destination = Events.Destination,
                Tipo = (string)Mensaje["Tipo"],
                Ventana = Mensaje["Ventana"] as JObject
            };
        }

        /// <summary>La ventana del evento, del tipo VentanaMaria_* que nombra; una ventana genérica si el tipo no es ninguno de ellos.</summary>
        public static VentanaMariaEvents ObtenerVentanaMariaEvents(Evento Evento)
        {
            Type Tipo = Evento.Tipo == null ? null : typeof(VentanaMariaEvents).Assembly.GetType(typeof(VentanaMariaEvents).Namespace + "." + Evento.Tipo);
            if (Tipo == null || !typeof(VentanaMariaEvents).IsAssignableFrom(Tipo))
                Tipo = typeof(VentanaMariaEvents);
            return (VentanaMariaEvents)(Evento.Ventana ?? new JObject()).ToObject(Tipo);
        }

        /// <summary>Evento que pide al terminal que cancele el proceso.</summary>
        public static Events GenerarEventsCancelar(int Source, int Terminal, int ProcesoID)
        {
            return new Events
            {
                ProcesoID = ProcesoID,
                Source = Source,
                Destination = Terminal,
                Mensaje = JsonConvert.SerializeObject(new { Tipo = "Cancelar" }),
                Fecha = DateTime.Now
            };
        }

        /// <summary>Minutos que tiene el usuario para responder una pregunta de MARIA (el valor de TiempoRespuestaMinutos lo reemplaza).</summary>
        public static int CantidadMinutosResponderPregunta()
        {
            return 15;
        }
    }
}
