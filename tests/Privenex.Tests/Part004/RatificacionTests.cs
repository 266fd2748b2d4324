/*
 * Drives the Ratificacion endpoints over HTTP through the Api helper. Gestor unwraps the session
 * answer the controller passes on and checks its wrapped status, so most tests first open a portal
 * session and then call the action that needs it. Ratification results are read back from the
 * history table. Rows a test writes or inserts are deleted by Generadorid in finally blocks, so a
 * rerun sees the same table. Session state lives in the portal between calls, which is why tests
 * log in again before each check that needs a session.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Privenex.Tests.Part003;
using Xunit;

namespace Privenex.Tests.Part004
{
    /// <summary>
    /// RatificacionController over HTTP, on the session manager and the AFIP portal stand-ins (stubs/servers/standin.py:
    /// clave fiscal users 20123456786/Raul2024, acting also for 30712345671 with DESP and ATA, and 27234567891/Maria2024;
    /// declaration 24073EC01000201C of 30712345671, pending on a fresh stand-in) and the RatificacionDespachoHistorico table.
    /// What AfipRatificacion itself decides is left to Part006/AfipRatificacionTests.
    /// </summary>
    public class RatificacionTests
    {
        /// <summary>
        /// `Declaracion` is the concatenation of `Modelo`'s parts: 24 + 073 + EC01 + 000201 + C
        /// gives 24073EC01000201C, which the history lookup below relies on.
        /// </summary>
        const string Raul = "20123456786", Maria = "27234567891", Sur = "30712345671", Declaracion = "24073EC01000201C";

        /// <summary>
        /// Request body for the ratification actions: logs in with `Raul` acting for `Sur`, with
        /// the declaration split into Anio, Aduana, TipoDeclaracion, Secuencia and
        /// DigitoVerificador. The JSON field TipoAgente takes its name from the parameter, so
        /// renaming the parameter renames the field.
        /// </summary>
        static object Modelo(string TipoAgente) => new
        {
            CuitLogin = Raul, PassLogin = "Raul2024", CuitDespa = Sur, TipoAgente,
            Anio = "24", Aduana = "073", TipoDeclaracion = "EC01", Secuencia = "000201", DigitoVerificador = "C"
        };

        /// <summary>The session manager's answer as AfipSessionApiResponse hands it on: status and object.</summary>
        static JToken Gestor(Api A, string Accion, object Cuerpo, int Estado = 200)
        {
            // The wrapped StatusCode is checked apart from the HTTP status, so a caller passes
            // Estado 404 to expect that no session exists.
            var R = A.PostOk("api/Ratificacion/" + Accion, Cuerpo)["ParsedResponse"];
            Assert.Equal(Estado, (int)R["StatusCode"]);
            return R["ResponseObject"];
        }

        [Fact]
        public void SesionesAfip_LoginConElClienteDelToken_InfoAppYListas()
        {
            // Sessions opened through operador carry Id 1002. Listing that Id succeeds, while
            // asking for Id 1001 is refused.
            var A = new Api("operador", "Clave456");
            Assert.True((bool)Gestor(A, "Login", new { Cuit = Maria, Password = "Maria2024" })["Success"]);
            var Sesion = Gestor(A, "GetSessionInfo", new { Cuit = Maria });
            Assert.Equal("1002", (string)Sesion["Id"]);
            Assert.Equal(Maria, (string)Sesion["Cuit"]);
            var App = Gestor(A, "GetApp", new { Cuit = Maria, NombreAplicacion = "gestion_raf" });
            Assert.Equal("gestion_raf", (string)App["Service"]);
            Assert.False(string.IsNullOrEmpty((string)App["ServiceCredential"]["sign"]));

            // The token-based list and the explicit Id list must both contain the new session and
            // only entries with Id 1002.
            foreach (var Lista in new[] { Gestor(A, "ListSessions_TK_IdCliente", null), Gestor(A, "ListSessions", new { Id = "1002" }) })
            {
                Assert.Contains(Maria, Lista.Select(S => (string)S["Cuit"]));
                Assert.All(Lista, S => Assert.Equal("1002", (string)S["Id"]));
            }
            // A foreign Id is refused at the HTTP level with 403, not in the wrapped status.
            Assert.Equal(HttpStatusCode.Forbidden, A.Post("api/Ratificacion/ListSessions", new { Id = "1001" }).StatusCode);
            Assert.Contains(Maria, Gestor(A, "ListSessions_NoParam", null).Select(S => (string)S["Cuit"]));
            // A wrong password still goes through PostOk; the 401 exists only inside
            // ParsedResponse.
            Assert.Equal(401, (int)A.PostOk("api/Ratificacion/Login", new { Cuit = Maria, Password = "mala" })["ParsedResponse"]["StatusCode"]);

            // admin has no client number in its token
            var Admin = new Api("admin", "1234").Post("api/Ratificacion/ListSessions_TK_IdCliente");
            // The action fails with 500, and its body names the TK_idClientePrivenex claim it
            // looked for.
            Assert.Equal(HttpStatusCode.InternalServerError, Admin.StatusCode);
            Assert.Contains("TK_idClientePrivenex", Admin.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void SesionesAfip_RemoveSessionByIdYByCuit()
        {
            var A = new Api("operador", "Clave456");
            Gestor(A, "Login", new { Cuit = Maria, Password = "Maria2024" });
            // The default Api client is refused with 403 for Id 1002, so the session survives
            // until operador removes it.
            Assert.Equal(HttpStatusCode.Forbidden, new Api().Post("api/Ratificacion/RemoveSessionById", new { Id = "1002" }).StatusCode);
            // The removal answer is a text naming the closed CUIT. After it, GetSessionInfo wraps
            // 404.
            Assert.Contains(Maria, (string)Gestor(A, "RemoveSessionById", new { Id = "1002" }));
            Gestor(A, "GetSessionInfo", new { Cuit = Maria }, 404);

            Gestor(A, "Login", new { Cuit = Maria, Password = "Maria2024" });
            // A second login makes the exact CUIT-based message checkable. Repeating the removal
            // finds no session and wraps 404.
            Assert.Equal("Sesión cerrada: " + Maria, (string)Gestor(A, "RemoveSessionByCuit", new { CuitLogin = Maria }));
            Gestor(A, "RemoveSessionByCuit", new { CuitLogin = Maria }, 404);
        }

        [Fact]
        public void CanRatificarDespacho_EmpresaConTipoAgente()
        {
            var A = new Api();
            Gestor(A, "Login", new { Cuit = Raul, Password = "Raul2024" });
            // This call needs the portal login opened just before it.
            var R = A.PostOk("api/Ratificacion/CanRatificarDespacho", Modelo("DESP"));
            Assert.Equal("Control_Inicial_Pendiente", (string)R["ScrapResult"]);
            Assert.True((bool)R["Result"]["WasSuccessful"]);
            // With `Sur` acting through DESP, the result asks for the agent combo to be posted and
            // maps its label to the DESP value.
            Assert.True((bool)R["Result"]["RequiresPostComboAgente"]);
            Assert.Equal("DESP", (string)R["Result"]["ComboAgenteValues"]["Despachante de Aduana"]);
            // Remarks comes back as JSON null, not as an empty string.
            Assert.Equal(JTokenType.Null, R["Result"]["Remarks"].Type);
        }

        /// <summary>On a fresh stand-in the declaration is ratified (channel ROJO); on later runs the portal says it already was.</summary>
        [Fact]
        public void TryRatificarDespacho_GuardaElResultado_QueElHistoricoDevuelve()
        {
            var A = new Api();
            Gestor(A, "Login", new { Cuit = Raul, Password = "Raul2024" });
            var R = A.PostOk("api/Ratificacion/TryRatificarDespacho", Modelo("DESP"));
            string Mensaje = (string)R["ResultMessage"];
            Assert.Equal("Ok_Login", (string)R["ScrapResult"]);
            // Ratificada records which of the two accepted replies came back, so the history check
            // can expect ROJO or an empty CanalAsignado.
            bool Ratificada = Mensaje == "Ratificación exitosa, mensaje AFIP: Canal Asignado : ROJO";
            // Mensaje is the failure text, so an unexpected portal reply shows up in the test
            // output.
            Assert.True(Ratificada || Mensaje == "Mensaje AFIP: La declaración ingresada ya fue ratificada.", Mensaje);

            // Last() is taken as the row this call wrote for the company and declaration.
            var Fila = A.PostOk("api/Ratificacion/getRatificacionDespachoHistorico", new { CuitDespachante = Sur, Despacho = Declaracion }).Last();
            try
            {
                Assert.Equal(Mensaje, (string)Fila["ResultMessage"]);
                Assert.Equal("Ok_Login", (string)Fila["ScrapResult"]);
                Assert.Equal(Ratificada ? "ROJO" : "", (string)Fila["CanalAsignado"]);
                // EmpresaCombo holds the acting company's CUIT, and CuitLogin holds the user who
                // logged in.
                Assert.Equal(new[] { Raul, Sur, "DESP" }, new[] { (string)Fila["CuitLogin"], (string)Fila["EmpresaCombo"], (string)Fila["TipoAgente"] });
                // Two minutes of slack covers the time the portal calls take while still tying the
                // row to this run.
                Assert.True(DateTime.Now - (DateTime)Fila["FechaRatificacion"] < TimeSpan.FromMinutes(2));
            }
            finally
            {
                // The row is deleted even when an assertion fails, so the next run's Last() cannot
                // pick it up.
                BaseDatos003.Escalar("DELETE FROM RatificacionDespachoHistorico WHERE Generadorid = @p0", (long)Fila["Generadorid"]);
            }
        }

        [Fact]
        public void HistoricoPorFecha_DelDespachanteEntreFechasConElUltimoDiaEntero()
        {
            // A random value, 209 plus eight digits (for example 20912345678), keeps these rows
            // apart from other table data, so the date queries see only the two inserts.
            string Cuit = "209" + new Random().Next(10000000, 99999999);
            // Inserts rows at 23:30 on 15 March and 08:00 on 17 March 2020. Each Despacho ends in
            // its day number, giving 20001IC04000015 and 20001IC04000017.
            var Ids = new[] { new DateTime(2020, 3, 15, 23, 30, 0), new DateTime(2020, 3, 17, 8, 0, 0) }.Select(F => BaseDatos003.Insertar("RatificacionDespachoHistorico",
                new { FechaRatificacion = F, CuitLogin = Raul, CuitDespa = Cuit, Despacho = "20001IC040000" + F.Day, ResultMessage = "m", ScrapResult = "Ok_Login" })).ToList();
            try
            {
                var A = new Api();
                // Two date formats are mixed. With FechaHasta 15/03/2020 the 23:30 row is still
                // returned, so the end date covers its whole day rather than stopping at midnight.
                var Filas = A.PostOk("api/Ratificacion/getRatificacionesDespachosHistoricosPorFecha", new { CuitDespachante = Cuit, FechaDesde = "2020-03-10", FechaHasta = "15/03/2020" });
                Assert.Equal(new[] { "20001IC04000015" }, Filas.Select(F => (string)F["Despacho"]));
                // 20200315 through 2020-03-17 returns both rows, because the 08:00 row on the 17th
                // falls inside the last day.
                Assert.Equal(2, A.PostOk("api/Ratificacion/getRatificacionesDespachosHistoricosPorFecha", new { CuitDespachante = Cuit, FechaDesde = "20200315", FechaHasta = "2020-03-17" }).Count());
                // 16 March has no rows, and the endpoint then answers with a plain string instead
                // of an empty array.
                Assert.Equal("Sin datos de registros historicos", (string)A.PostOk("api/Ratificacion/getRatificacionesDespachosHistoricosPorFecha",
                    new { CuitDespachante = Cuit, FechaDesde = "2020-03-16", FechaHasta = "2020-03-16" }));
            }
            finally
            {
                // Removes both inserted rows by the ids Insertar returned, even after a failed
                // assertion.
                foreach (int Id in Ids) BaseDatos003.Escalar("DELETE FROM RatificacionDespachoHistorico WHERE Generadorid = @p0", Id);
            }
        }

        [Fact]
        public void Dummy_DevuelveElUserAgent()
        {
            using (var Http = new HttpClient())
            {
                // The raw client sets its own User-Agent product PruebaRatificacion with version
                // 2.1.
                Http.DefaultRequestHeaders.UserAgent.ParseAdd("PruebaRatificacion/2.1");
                var R = Http.PostAsync(Api.Url + "api/Ratificacion/Dummy", null).Result;
                Assert.Equal(HttpStatusCode.OK, R.StatusCode);
                // Dummy echoes the parsed User-Agent; the first entry's Product.Name is the part
                // before the slash.
                Assert.Equal("PruebaRatificacion", (string)JToken.Parse(R.Content.ReadAsStringAsync().Result)[0]["Product"]["Name"]);
            }
        }

        [Fact]
        public void HistoricoSinDespacho_Es400()
        {
            var A = new Api();
            // Despacho is required by model validation, so omitting it yields 400 with the
            // standard required-field message.
            var R = A.Post("api/Ratificacion/getRatificacionDespachoHistorico", new { CuitDespachante = Sur });
            Assert.Equal(HttpStatusCode.BadRequest, R.StatusCode);
            Assert.Contains("The Despacho field is required.", R.Content.ReadAsStringAsync().Result);
        }
    }
}
