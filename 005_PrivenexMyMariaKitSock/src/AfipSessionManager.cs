/*
 * Checks and opens sessions for a CUIT against a remote session service over HTTP GET and maps the
 * JSON replies onto small response types. loginWithValidate first asks getSessionInfo whether a
 * session exists and calls the two-argument afipSessionManagerLogin only when the lookup is not
 * 200 or has no payload. Each request helper sends a GET, reads the whole body as text and
 * deserializes it with Newtonsoft.Json. The login and closeSession helpers also turn an HTTP error
 * reply that has a body into a result object, while getSessionInfo lets such errors propagate. No
 * state is shared between calls; base addresses come either from the UrlAfipSessionManager app
 * setting or from a fixed address.
 */
using System;
using System.IO;
using System.Net;

namespace Privenex.MyMaria.KitSock
{
    /// <summary>
    /// Empty type used only as the type of SessionInfo.afip, so any fields under that JSON key are
    /// dropped when the reply is deserialized.
    /// </summary>
    public class Afip
    {
    }

    /// <summary>
    /// Payload of a session lookup; loginWithValidate only checks whether it is null and never
    /// reads its fields.
    /// </summary>
    public class SessionInfo
    {
        public string id { get; set; }
        public string cuit { get; set; }
        public Afip afip { get; set; }
        public DateTime creationDate { get; set; }
        public DateTime lastRefresh { get; set; }
        public int refreshCount { get; set; }
        public object requestResults { get; set; }

    }
    /// <summary>
    /// Envelope returned by getSessionInfo; a statusCode of 200 with a non-null responseObject is
    /// what loginWithValidate treats as an already open session.
    /// </summary>
    public class AfipSessionInfo
    {
        public int statusCode { get; set; }
        public string apiMessage { get; set; }
        public SessionInfo responseObject { get; set; }

    }

    /// <summary>
    /// Detail block of a login or closeSession reply; loginWithValidate reads code and message but
    /// returns the same failure for every code.
    /// </summary>
    public class ResponseObject
    {
        public int code { get; set; }
        public string message { get; set; }
        public string messageException { get; set; }
    }

    /// <summary>
    /// Envelope for login and closeSession replies, filled either from a success body or from the
    /// body of an HTTP error reply.
    /// </summary>
    public class AfipSessionStatus
    {
        public int statusCode { get; set; }
        public string apiMessage { get; set; }
        public ResponseObject responseObject { get; set; }
    }
    public class AfipSessionManager {
        /// <summary>
        /// Returns success without logging in when the lookup shows an open session, and otherwise
        /// logs in with cuitLogin and clave; cuitDespa and aduana are not read here, and a null
        /// lookup result makes the statusCode read throw.
        /// </summary>
        public RespuestaKitSock loginWithValidate(string cuitLogin, string clave, string cuitDespa, string aduana) {
                        
            

            AfipSessionStatus respuestaLogin = null;
            
           
            AfipSessionInfo getSessionInfoRes = getSessionInfo(cuitLogin);
            // A lookup status other than 200 forces a login; a null login result or a non-200
            // status returns failure, with a null message when the reply carries no
            // responseObject.
            if(getSessionInfoRes.statusCode != 200){

               respuestaLogin = afipSessionManagerLogin(cuitLogin, clave);
               if (respuestaLogin == null || respuestaLogin.statusCode != 200)
               {
                   return new RespuestaKitSock(false, respuestaLogin?.responseObject?.message);
               }
            }
            else{
                // A 200 lookup with no payload also means there is no usable session, so a login
                // is tried and its reply is mapped in detail below.
                if (getSessionInfoRes.responseObject == null)
                {
                   respuestaLogin = afipSessionManagerLogin(cuitLogin, clave);
                    if (respuestaLogin != null)
                    {
                        if (respuestaLogin.statusCode != 200)
                        {
                            // A failed login without a detail block still gets a fixed failure
                            // text so the caller never sees a null message on this path.
                            if (respuestaLogin.responseObject == null)
                            {
                                Console.WriteLine("Error");
                                return new RespuestaKitSock(false, "Error no controlados, el objeto responseObject null. ");
                            }
                            // Codes 250, 4 and any other code all give the same result: failure
                            // carrying the service message.
                            if (respuestaLogin.responseObject.code == 250)
                            {
                                Console.WriteLine("Error");
                                return new RespuestaKitSock(false, respuestaLogin.responseObject.message);
                            }
                            else if (respuestaLogin.responseObject.code == 4)
                            {
                                Console.WriteLine("Error");
                                return new RespuestaKitSock(false, respuestaLogin.responseObject.message);
                            }
                            else
                            {
                                Console.WriteLine("Error");
                                return new RespuestaKitSock(false, respuestaLogin.responseObject.message);
                            }
                        }
                        else
                        {
                            return new RespuestaKitSock(true, respuestaLogin.responseObject?.message);
                        }
                    }

                }

            }
            
            // Reached after a successful login on the first branch, when the login call returned
            // null on the second branch, or when a session already existed; in the last two cases
            // respuestaLogin is null, so success comes back with a null message.
            return new RespuestaKitSock(true, respuestaLogin?.responseObject?.message);

            
        
         }            
        

        /// <summary>
        /// Overload that also sends a token and targets a fixed base address instead of the app
        /// setting; loginWithValidate uses only the two-argument overload.
        /// </summary>
        public AfipSessionStatus afipSessionManagerLogin(string cuit, string password, string token)
        {
            try
            {
                // Only the password is escaped, and a null password is sent as an empty value;
                // cuit and token are concatenated exactly as passed.
                HttpWebRequest request = WebRequest.Create("https://api.sessionhub.example/AfipSessionManager/AfipSession/Login?cuit=" + cuit + "&Password=" + Uri.EscapeDataString(password ?? "") + "&Token=" + token) as HttpWebRequest;
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;
                string strReturn = "";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        strReturn = sr.ReadToEnd();
                        sr.Close();
                    }
                }

                //se deserializa el texto json  
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(strReturn);
            }
            catch (WebException  wex)
            {
                // With no HTTP response, such as a failed connection, the exception is rethrown
                // instead of being mapped.
                if (wex.Response == null) throw;
                using (var reader = new StreamReader(wex.Response.GetResponseStream()))
                {
                    var responseText = reader.ReadToEnd();

                    // An error status with a body is deserialized into the same type, so callers
                    // read the failure from statusCode and responseObject instead of catching an
                    // exception.
                    var jsonError = Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(responseText);
                    return jsonError;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public AfipSessionStatus afipSessionManagerLogin(string cuit, string password)
        {

            try
            {
                // The base address is read from the UrlAfipSessionManager app setting; if that key
                // is missing the concatenation yields a relative path and WebRequest.Create fails.
                HttpWebRequest request = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["UrlAfipSessionManager"] + "/afipsession/Login?cuit=" + cuit + "&Password=" + Uri.EscapeDataString(password ?? "")) as HttpWebRequest;
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";                
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;

                string strReturn = "";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        strReturn = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                

                //se deserializa el texto json  
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(strReturn);
                
            }
            catch (WebException wex)
            {
                if (wex.Response == null) throw;
                using (var reader = new StreamReader(wex.Response.GetResponseStream()))
                {
                    var responseText = reader.ReadToEnd();

                    var jsonError = Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(responseText);
                    return jsonError;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends a GET with the cuit and a fixed service value to the fixed base address and maps
        /// replies and error bodies the same way the login helpers do.
        /// </summary>
        public AfipSessionStatus closeSession(string cuit)
        {
            try
            {
                HttpWebRequest request = WebRequest.Create("https://api.sessionhub.example/AfipSessionManager/AfipSession/GetApp?cuit=" + cuit + "&service=asd") as HttpWebRequest;
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";                
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;
                
                string strReturn = "";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        strReturn = sr.ReadToEnd();
                        sr.Close();
                    }
                }

                //se deserializa el texto json  
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(strReturn);
            }
            catch (WebException wex)
            {
                if (wex.Response == null) throw;
                using (var reader = new StreamReader(wex.Response.GetResponseStream()))
                {
                    var responseText = reader.ReadToEnd();

                    var jsonError = Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionStatus>(responseText);
                    return jsonError;
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the other helpers it has no WebException handler, so an error status or failed
        /// connection reaches the caller as an exception.
        /// </summary>
        public AfipSessionInfo getSessionInfo(string cuit)
        {

            try
            {
                HttpWebRequest request = WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["UrlAfipSessionManager"] + "/afipsession/GetSessionInfo?cuit=" + cuit) as HttpWebRequest;
                request.Method = "GET";
                request.ContentType = "application/x-www-form-urlencoded";
                request.KeepAlive = true;
                request.ProtocolVersion = HttpVersion.Version11;

                string strReturn = "";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {

                    using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                    {
                        strReturn = sr.ReadToEnd();
                        sr.Close();
                    }
                }
                

                //se deserializa el texto json  
                return Newtonsoft.Json.JsonConvert.DeserializeObject<AfipSessionInfo>(strReturn);

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

    }
}
