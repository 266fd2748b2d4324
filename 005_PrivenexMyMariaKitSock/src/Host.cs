using System;

namespace Privenex.MyMaria.KitSock
{
    /// <summary>
    /// Clase que que agrupa el nombre del host del servidor maria y el workspace donde esta corriendo killa.
    /// </summary>
    public class Host {
        public String HostName;

        public String WorkSpace;

        /// <summary>
        /// getSrvBuf copies both values onto every request buffer, so they pick the target of each
        /// service call.
        /// </summary>
        public Host(string hostName, string workSpace) {
            this.HostName = hostName;
            this.WorkSpace = workSpace;
        }
        
    }
}
