/*
 * Fields read by loginMaria to build its request: TokenKit's five values plus Aduana and
 * TokenPrivenex.
 */
using System;

namespace Privenex.MyMaria.KitSock
{
    public class TokenKitLogin {
        public String Cuil;
        public String Cuit;
        public String Tage;
        public String TipoTarjeta;
        public String TimeStamp;
        public String Aduana;
        public String TokenPrivenex;
    }
}
