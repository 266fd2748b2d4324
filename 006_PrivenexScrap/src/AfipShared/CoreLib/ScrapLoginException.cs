using System;

namespace Privenex.Scrap.AfipShared.CoreLib
{
    /// <summary>El portal de AFIP no entregó la autorización (token y sign) para entrar al servicio.</summary>
    public class ScrapLoginException : Exception
    {
        public ScrapLoginException(string Mensaje) : base(Mensaje)
        {
        }
    }
}
