/*
 * Wraps HTTP access to the API for the tests. The constructor posts the user name and password to
 * the login route and keeps the returned access and refresh tokens. The instance methods then send
 * each request with an Authorization header built from that token and the user name. The static
 * Post is the shared low-level sender: the constructor uses it before any token exists, and tests
 * use it to send requests with no authorization at all. Every call blocks on the HttpClient task
 * with .Result, so each returns only once the response has arrived.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Privenex.Tests.Part004
{
    /// <summary>Calls the API running in Apache on 127.0.0.1:44360, signed in as a sample user.</summary>
    public class Api
    {
        public const string Url = "http://127.0.0.1:44360/";
        /// <summary>
        /// One HttpClient is shared by every Api instance and by the static Post, so all tests
        /// reuse the same client and its connections.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();
        public string Usuario { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }

        public Api(string usuario = "despachante", string clave = "Clave123")
        {
            Usuario = usuario;
            // Logs in with no Authorization header. If the body is not JSON, JObject.Parse throws,
            // so any test class that builds an Api in a field initializer fails when it is
            // constructed.
            var tokens = JObject.Parse(Post("api/Account/ValidLogin", new { UserName = usuario, Password = clave }, null).Content.ReadAsStringAsync().Result);
            // A missing property casts to null, and later headers then read "Bearer :despachante"
            // for the default user.
            AccessToken = (string)tokens["AccessToken"];
            RefreshToken = (string)tokens["RefreshToken"];
        }

        public static HttpResponseMessage Post(string ruta, object cuerpo, string autorizacion)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Post, Url + ruta)
            {
                Content = new StringContent(cuerpo == null ? "" : JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json")
            };
            // A null authorization sends no header at all, which the tests use to check 401
            // answers.
            if (autorizacion != null)
                pedido.Headers.TryAddWithoutValidation("Authorization", autorizacion);
            return Http.SendAsync(pedido).Result;
        }

        /// <summary>POST with the access token in the form the controllers read ("Bearer token:user").</summary>
        public HttpResponseMessage Post(string ruta, object cuerpo = null)
        {
            // For example, token "abc" and user "despachante" give the header "Bearer
            // abc:despachante".
            return Post(ruta, cuerpo, "Bearer " + AccessToken + ":" + Usuario);
        }

        /// <summary>GET with the access token.</summary>
        public HttpResponseMessage Get(string ruta)
        {
            var pedido = new HttpRequestMessage(HttpMethod.Get, Url + ruta);
            pedido.Headers.TryAddWithoutValidation("Authorization", "Bearer " + AccessToken + ":" + Usuario);
            return Http.SendAsync(pedido).Result;
        }

        /// <summary>POST that must answer 200; returns the JSON body.</summary>
        public JToken PostOk(string ruta, object cuerpo = null)
        {
            var respuesta = Post(ruta, cuerpo);
            string texto = respuesta.Content.ReadAsStringAsync().Result;
            // The body is read before the assertion so a failure message shows route, numeric
            // status and body, such as "api/Log/GetLogName: 401 ...".
            Xunit.Assert.True(respuesta.StatusCode == HttpStatusCode.OK, ruta + ": " + (int)respuesta.StatusCode + " " + texto);
            // The body must be JSON, so a plain text answer has to arrive as a quoted JSON string,
            // which callers then cast to string.
            return JToken.Parse(texto);
        }
    }
}
