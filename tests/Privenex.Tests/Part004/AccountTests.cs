/*
 * Calls the Account endpoints, the authorization filter and the MVC pages of the running site over
 * HTTP. new Api() supplies despachante's access and refresh tokens. Protected calls send "Bearer",
 * the access token, a colon and the user name, and the filter answers 401 with "Token invalido"
 * when token and name don't belong together.
 */
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Privenex.Tests.Part004
{
    /// <summary>Account, CustomAuthenticationFilter and the MVC pages over HTTP (app in Apache on 127.0.0.1:44360); Advanced/Index is in AdvancedTests.</summary>
    public class AccountTests
    {
        static readonly HttpClient Http = new HttpClient();

        static string Texto(HttpResponseMessage R) => R.Content.ReadAsStringAsync().Result;

        static HttpResponseMessage Get(string Ruta) => Http.GetAsync(Api.Url + Ruta).Result;

        [Fact]
        public void ValidLogin_DaTokens_ClaveMalaEs401()
        {
            var A = new Api();
            // Three dot-separated segments, the shape of a JSON Web Token.
            Assert.Equal(3, A.AccessToken.Split('.').Length);
            Assert.NotEqual(A.AccessToken, A.RefreshToken);
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Account/ValidLogin", new { UserName = "despachante", Password = "Clave999" }, null).StatusCode);
        }

        [Fact]
        public void ValidRefreshToken_RenuevaAmbos_TokenDeOtroUsuarioEs401()
        {
            var A = new Api();
            // The anonymous member A.RefreshToken takes the name RefreshToken, matching the
            // explicit field used below.
            var R = Api.Post("api/Account/ValidRefreshToken", new { UserName = "despachante", A.RefreshToken }, null);
            Assert.Equal(HttpStatusCode.OK, R.StatusCode);
            var Nuevos = JObject.Parse(Texto(R));
            // The renewed access token authorizes despachante, and the renewed refresh token can
            // itself be refreshed.
            Assert.Equal(HttpStatusCode.OK, Api.Post("api/Account/Test", null, "Bearer " + Nuevos["AccessToken"] + ":despachante").StatusCode);
            Assert.Equal(HttpStatusCode.OK, Api.Post("api/Account/ValidRefreshToken",
                new { UserName = "despachante", RefreshToken = (string)Nuevos["RefreshToken"] }, null).StatusCode);

            // A refresh token issued to operador is rejected for despachante.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Account/ValidRefreshToken",
                new { UserName = "despachante", new Api("operador", "Clave456").RefreshToken }, null).StatusCode);
            // the access token is no refresh token
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Account/ValidRefreshToken", new { UserName = "despachante", RefreshToken = A.AccessToken }, null).StatusCode);
        }

        [Fact]
        public void InfoLogin_DatosDelUsuario_ProyectoNoAutorizadoEs401()
        {
            var R = Api.Post("api/Account/InfoLogin", new { UserName = "operador", Password = "Clave456", NombreProyecto = "Privenex.AutomatizadorMaria.Web" }, null);
            Assert.Equal(HttpStatusCode.OK, R.StatusCode);
            var J = JObject.Parse(Texto(R));
            Assert.Equal("operador", (string)J["UserName"]);
            // This CUIT is the foreign despachante, Ajeno, in AdvancedTests.
            Assert.Equal("27111111117", (string)J["Despachantes"][0]["CUIT"]);
            Assert.Equal(1002, (int)J["Clientes"][0]["NroCliente"]);
            // A project not granted to operador gets 401 even with the right password.
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Account/InfoLogin",
                new { UserName = "operador", Password = "Clave456", NombreProyecto = "Privenex.AvisodeCargaApiNet" }, null).StatusCode);
        }

        [Fact]
        public void Test_DespachoOficializadoDeMaria()
        {
            // The text joins "Exitoso Login" with the number of an oficialized declaration.
            Assert.Equal("Exitoso Login22777SIMI001202N", (string)new Api().PostOk("api/Account/Test"));
        }

        [Fact]
        public void Filtro_SinTokenTokenMaloDeOtroUsuarioODeRefresco_Es401()
        {
            var A = new Api();
            // Four rejections: no header, a malformed token, despachante's token under another
            // name, and the refresh token with REFRESH_TK_ before the name, so refresh tokens
            // can't authorize calls.
            foreach (var Autorizacion in new[] { null, "Bearer x.y.z:despachante", "Bearer " + A.AccessToken + ":operador",
                "Bearer " + A.RefreshToken + ":REFRESH_TK_despachante" })
            {
                var R = Api.Post("api/Account/Test", null, Autorizacion);
                Assert.Equal(HttpStatusCode.Unauthorized, R.StatusCode);
                Assert.Contains("Token invalido", Texto(R));
            }
        }

        [Fact]
        public void Paginas_HomeYHerramientasEmailAbren_Index2MuestraUnTokenValido()
        {
            foreach (var Pagina in new[] { "Home/Index", "HerramientasEmail/Index" })
            {
                var R = Get(Pagina);
                Assert.Equal(HttpStatusCode.OK, R.StatusCode);
                Assert.Contains("<html", Texto(R));
            }
            // Index2 returns a bare token that authorizes as admin.
            var Token = Texto(Get("Home/Index2"));
            Assert.Equal(HttpStatusCode.OK, Api.Post("api/Account/Test", null, "Bearer " + Token + ":admin").StatusCode);
        }
    }
}
