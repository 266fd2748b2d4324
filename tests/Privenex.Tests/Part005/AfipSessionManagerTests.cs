/*
 * Exercises AfipSessionManager directly against the running session service. Each test first calls
 * closeSession on its CUIT, so it starts without an open session whatever earlier tests left. It
 * then logs in through loginWithValidate or KitMaria.loginMaria and checks the result with
 * getSessionInfo.
 */
using Privenex.MyMaria.KitSock;
using Xunit;

namespace Privenex.Tests.Part005
{
    // Necesitan los stand-ins de stubs/servers (sesiones AFIP en :5000 y https api.sessionhub.example, licencias en :9275).
    public class AfipSessionManagerTests
    {
        private readonly AfipSessionManager Afip = new AfipSessionManager();

        [Fact]
        public void LoginWithValidate_AbreLaSesionYCloseSessionLaCierra()
        {
            Afip.closeSession("27234567891");
            // Here the login CUIT and the acting CUIT are the same.
            Assert.True(Afip.loginWithValidate("27234567891", "Maria2024", "27234567891", "001").Estado);
            Assert.Equal("27234567891", Afip.getSessionInfo("27234567891").responseObject.cuit);
            Assert.Equal(404, Afip.closeSession("27234567891").statusCode);
            Assert.Equal(404, Afip.getSessionInfo("27234567891").statusCode);
        }

        [Fact]
        public void LoginWithValidate_SinSesion_EntraConElCuitDeLoginYDevuelveSuResultado()
        {
            Afip.closeSession("20123456786");
            // A wrong password returns Estado false together with the portal's message.
            var Rechazado = Afip.loginWithValidate("20123456786", "mala", "30712345671", "001");
            Assert.Equal("False|Clave o usuario incorrecto", Rechazado.Estado + "|" + Rechazado.Msg);
            Assert.True(Afip.loginWithValidate("20123456786", "Raul2024", "30712345671", "001").Estado);
            // Even when acting for another CUIT, the session is found under the login CUIT.
            Assert.Equal("20123456786", Afip.getSessionInfo("20123456786").responseObject.cuit);
        }

        [Fact]
        public void LoginMariaConToken_AbreLaSesionYTerminaEnLaLicenciaRechazada()
        {
            Afip.closeSession("20123456786");
            // loginMaria returns null here, yet the session it opened answers 200 afterwards.
            Assert.Null(new KitMaria().loginMaria("20123456786", "Raul2024", null, "20123456786", "001"));
            Assert.Equal(200, Afip.getSessionInfo("20123456786").statusCode);
        }
    }
}
