/*
 * Obtains login data in two steps. First, getKitMariaRegistro reads Token and Sign from the query
 * string of an HTTP redirect. Then getTokenKit base64-decodes Token as XML and copies five
 * elements into a TokenKit. getKitMariaRegistro returns null on failure, and getTokenKit needs a
 * non-null result.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using Privenex.Util;
using KITSOCK32;

namespace Privenex.MyMaria.KitSock
{
    /// <summary>
    /// Clase que service es para loguearse en el host maria y adquirir un token.
    /// </summary>
    public class LoginMariaAfip
    {
        

        public KitRegistroLogin getKitMariaRegistro(string cuitLogin, String cuitDespa)
        {

            try
            {
                var req = WebRequest.Create("http://kit-login.example:4000/Login/KitMariaRegistro?CuitLogin="+cuitLogin+"&CuitDespa="+cuitDespa+"&UserId=2.130&w10=true") as HttpWebRequest;
                req.Method = "GET";
                // Redirects are disabled so the Location header of the first response can be read
                // instead of followed.
                req.AllowAutoRedirect = false;
                req.ContentType = "application/x-www-form-urlencoded";
                req.KeepAlive = true;
                req.ProtocolVersion = HttpVersion.Version11;
                string url = "";
                string origen = "";
                // Get response
                using (var response = (HttpWebResponse)req.GetResponse())
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                         reader.ReadToEnd();
                        url = response.Headers["location"];
                        origen = response.ResponseUri.GetLeftPart(UriPartial.Authority);
                        reader.Close();
                    }
                }

                // Plus signs are escaped because ParseQueryString decodes + as a space, which
                // would alter base64 values. A missing Location header leaves url null, and the
                // resulting exception is logged and turned into null.
                String urlEscapada = url.Replace("+","%2B");
                Uri uri = new Uri(origen+urlEscapada);

                // Token is the first query value and Sign the second, taken by position rather
                // than by name.
                KitRegistroLogin kitRegistro = new KitRegistroLogin
                {
                    Token = System.Web.HttpUtility.ParseQueryString(uri.Query).Get(0),
                    Sign = System.Web.HttpUtility.ParseQueryString(uri.Query).Get(1)
                };

                return kitRegistro;


            }
            catch (Exception ex)
            {
                Privenex.Util.Log.MyLog.getLog("PrivenexMyMariaKitSock").Error("getKitMariaRegistro: " + ex.Message, ex);
                return null;
            }
            
        }
        public TokenKit getTokenKit(KitRegistroLogin kitRegistro)
        {
            String xml = HelperString.fromBase64ToString(kitRegistro.Token);
            XmlDocument doc = new XmlDocument();
            // With no resolver set, external entities or DTDs referenced by the XML are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            // Each value is the first element with that tag; a missing tag throws
            // NullReferenceException, which this method does not catch.
            TokenKit token = new TokenKit
            { 
                Cuil= doc.GetElementsByTagName("cuil")[0].InnerText,
                Cuit = doc.GetElementsByTagName("cuit")[0].InnerText,
                Tage = doc.GetElementsByTagName("tage")[0].InnerText,
                TimeStamp = doc.GetElementsByTagName("timestamp")[0].InnerText,
                TipoTarjeta= doc.GetElementsByTagName("tipoTarjeta")[0].InnerText
            };

            return token;

        }

       
    }

    public class TokenKit { 
        public String Cuil;
        public String Cuit;
        public String Tage;
      public String TipoTarjeta;
      public String TimeStamp;
    }
    public class KitRegistroLogin
    {
        public string Token;
        public string Sign;
    }

}
