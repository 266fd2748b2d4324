/*
 * Plain data classes: a session holding a CUIT, a logged-in flag and service names, and a success,
 * message and date response that ResponseAppAfip extends with a service name and a token-and-sign
 * credential.
 */
using System;
using System.Collections.Generic;

namespace Privenex.Afip.LoginV2
{
    public class AfipSession
    {
        public string Cuit { get; set; }
        public bool Logueado { get; set; }
        public List<string> Servicios { get; set; }
    }

    public class ResponseAfip
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public DateTime Date { get; set; }
    }

    public class ResponseAppAfip : ResponseAfip
    {
        public string Service { get; set; }
        public ServiceCredentialAfip ServiceCredential { get; set; }
    }

    public class ServiceCredentialAfip
    {
        public string token { get; set; }
        public string sign { get; set; }
    }
}
