/*
 * Checks CUIT and customs declaration number validation on fixed inputs. Also checks that the
 * session manager and AutoLoginV2 response wrappers keep a WebException whose body is an HTML
 * error page instead of JSON, exposing its text and leaving no parsed response.
 */
using System.Net;
using Privenex.AutoLoginV2.ClientLib;
using Privenex.JaldeMex.CoreLib.Models;
using Privenex.Util;
using Privenex.Utilidades.General;
using Xunit;

namespace Privenex.Tests.Part001
{
    public class ValidacionTests
    {
        /// <summary>
        /// For the first case, weighting the first ten digits by 5,4,3,2,7,6,5,4,3,2 gives 2×5 =
        /// 10, and 11 − 10 = 1, so only a final 1 passes; ten digits or a trailing letter fail.
        /// </summary>
        [Theory]
        [InlineData("20000000001", true)]
        [InlineData("20000000002", false)]
        [InlineData("2000000000", false)]
        [InlineData("2000000000A", false)]
        public void Cuit_VerificaDigitoModulo11(string cuit, bool valido)
        {
            Assert.Equal(valido, Validation.isValidCuit(cuit));
        }

        /// <summary>
        /// The valid cases have sixteen characters ending in a letter; ending in a digit or having
        /// only fifteen characters fails.
        /// </summary>
        [Theory]
        [InlineData("22777SIMI001202N", true)]
        [InlineData("23073TRM4002796L", true)]
        [InlineData("22777SIMI0012021", false)]
        [InlineData("22777SIMI001202", false)]
        public void Destinacion_AnioAduanaTipoNumeroYLetra(string despacho, bool valido)
        {
            Assert.Equal(valido, Validation.isValidDestinacion(despacho));
        }
    }

    /// <summary>Las respuestas de error del gestor de sesiones (001) y de AutoLoginV2 (002), con un cuerpo que no es JSON.</summary>
    public class RespuestaDeErrorTests
    {
        /// <summary>
        /// Requests a page that doesn't exist on a remote HTTPS server, so these tests need network
        /// access and rely on that server's error page containing the expected text.
        /// </summary>
        static WebException PaginaDeError()
        {
            return Assert.Throws<WebException>(() => new WebClient().DownloadString("https://serviciosadu.afip.gob.ar/noexiste"));
        }

        [Fact]
        public void CuerpoHtml_QuedaEnvueltoConSuTextoYSinRespuestaLeida()
        {
            WebException Error = PaginaDeError();
            var Sesion = new AfipSessionApiResponse<string>(Error);
            Assert.Same(Error, Sesion.WrappedException);
            Assert.Contains("Página inexistente", Sesion.ExceptionBodyText);
            Assert.Null(Sesion.ParsedResponse);

            var AutoLogin = new AutoLoginV2ApiResponse<string>(PaginaDeError());
            Assert.Contains("Página inexistente", AutoLogin.ExceptionBodyText);
            Assert.Null(AutoLogin.ParsedResponse);
        }
    }
}
