using System.Collections.Generic;

namespace Privenex.Utilidades.General.Entidades.WebUtils
{
    /// <summary>Estado de una fila de grilla web: si tiene error y sus mensajes.</summary>
    public class WebUtilsListaDatosFila
    {
        public bool Error { get; set; }
        public List<string> Errores { get; set; } = new List<string>();
    }
}
