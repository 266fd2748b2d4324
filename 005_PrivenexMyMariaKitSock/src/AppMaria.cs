/*
 * Shared version and licence strings that loginMaria sends as request fields.
 */
using System;

namespace Privenex.MyMaria.KitSock
{
    public static class AppMaria
    {
        public static String VersionApp = "68.9";
        public static String Licencia = "LICENCIA_PLACEHOLDER";
    }
}
