using Newtonsoft.Json.Linq;

namespace Privenex.AutomatizadorMaria.Modelo.MariaModel.Eventos
{
    /// <summary>Evento leído de su mensaje: tipo y ventana de MARIA que lleva.</summary>
    public class Evento
    {
        public int ID { get; set; }
        public int Source { get; set; }
        public int Destination { get; set; }
        public string Tipo { get; set; }
        public JObject Ventana { get; set; }
    }
}
