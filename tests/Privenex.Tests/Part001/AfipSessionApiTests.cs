using System.Linq;
using System.Net;
using Privenex.Scrap.SessionManager.Client;
using Xunit;

namespace Privenex.Tests.Part001
{
    public class AfipSessionApiTests
    {
        private const string Cuit = "27234567891";
        private readonly AfipSessionApi Api = new AfipSessionApi();

        [Fact]
        public void Login_AbreSesionQueInfoListaYGetAppEncuentran()
        {
            Assert.Equal(HttpStatusCode.OK, Api.Login(Cuit, "Maria2024", Id: "cliente-7").ParsedResponse.StatusCode);
            Assert.Equal("cliente-7", Api.GetSessionInfo(Cuit).ParsedResponse.ResponseObject.Id);
            Assert.Contains(Api.ListSessions("cliente-7").ParsedResponse.ResponseObject, S => S.Cuit == Cuit);
            var credencial = Api.GetApp(Cuit, "gestion_raf").ParsedResponse.ResponseObject.ServiceCredential;
            Assert.False(string.IsNullOrEmpty(credencial.token) || string.IsNullOrEmpty(credencial.sign));
        }

        [Fact]
        public void RemoveSessionByCuitYById_CierranLaSesion()
        {
            Api.Login(Cuit, "Maria2024", Id: "cliente-8");
            Assert.Equal(HttpStatusCode.OK, Api.RemoveSessionByCuit(Cuit).ParsedResponse.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Api.GetSessionInfo(Cuit).ParsedResponse.StatusCode);
            Api.Login(Cuit, "Maria2024", Id: "cliente-9");
            Assert.Equal(HttpStatusCode.OK, Api.RemoveSessionById("cliente-9").ParsedResponse.StatusCode);
            Assert.Empty(Api.ListSessions("cliente-9").ParsedResponse.ResponseObject);
        }

        [Fact]
        public void ClaveIncorrectaYSesionInexistente_DevuelvenElErrorDelServidor()
        {
            var login = Api.Login(Cuit, "otra");
            Assert.NotNull(login.WrappedException);
            Assert.Equal(HttpStatusCode.Unauthorized, login.ParsedResponse.StatusCode);
            Api.RemoveSessionByCuit(Cuit);
            Assert.Equal(HttpStatusCode.NotFound, Api.RemoveSessionById("no-existe").ParsedResponse.StatusCode);
            Assert.Null(Api.GetSessionInfo(Cuit).ParsedResponse.ResponseObject);
        }
    }
}
