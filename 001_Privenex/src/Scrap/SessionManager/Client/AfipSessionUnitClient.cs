/*
 * Session record as the session-manager service reports it, deserialized into GetSessionInfo and
 * ListSessions payloads.
 */
using Privenex.Afip.LoginV2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Privenex.Scrap.SessionManager.Client
{
    public class AfipSessionUnitClient
    {
        public string Id { get; set; }
        public string Cuit { get; set; }
        /// <summary>
        /// Afip has no setter, so Json.NET can only set it through the constructor parameter of the
        /// same name.
        /// </summary>
        public AfipSession Afip { get; }
        public DateTime CreationDate { get; set; }
        public DateTime LastRefresh { get; set; }
        public int RefreshCount { get; set; } = 0;
        public List<ResponseAfip> RequestResults { get; set; }
        public AfipSessionUnitClient(AfipSession Afip, string Id)
        {
            this.Afip = Afip;
            this.Id = Id;
        }
    }
}
