/*
 * Checks LogController and the email route over HTTP: each call must succeed with a token and
 * answer 401 without one. The email test reads only the part of smtp.log written after its own
 * send, so earlier entries cannot satisfy its assertions.
 */
using System.Net;
using Xunit;

namespace Privenex.Tests.Part004
{
    /// <summary>LogController y el EmailController de HerramientasEmail sobre HTTP.</summary>
    public class HerramientasTests
    {
        readonly Api api = new Api();

        [Fact]
        public void Log_GetLogName_ElArchivoDelRegistroDelPrograma()
        {
            // The answer is a JSON string holding the log path.
            Assert.Equal("/srv/privenex/logs/privenex.log", (string)api.PostOk("api/Log/GetLogName"));
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Log/GetLogName", null, null).StatusCode);
        }

        [Fact]
        public void Email_EnviarCorreoAvisos_MandaElResumenAlDestinatario()
        {
            // A random local part makes the To and Subject lines unique to this run.
            string mail = Registro004.Marca() + "@despachos.example";
            // Takes the log length before sending, so only text appended after this point is
            // searched.
            long desde = Registro004.Largo("smtp.log");
            Assert.Equal("Correo enviado con éxito", (string)api.PostOk("api/Email/EnviarCorreoAvisos", new { Destinatario = mail, Asunto = "Resumen " + mail }));
            string smtp = Registro004.Desde("smtp.log", desde);
            Assert.Contains("To: " + mail, smtp);
            Assert.Contains("Subject: Resumen " + mail, smtp);
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/Email/EnviarCorreoAvisos", new { Destinatario = mail, Asunto = "x" }, null).StatusCode);
        }
    }
}
