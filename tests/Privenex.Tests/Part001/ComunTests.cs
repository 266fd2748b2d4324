using System.Linq;
using Privenex.Util;
using Privenex.Utilidades.General;
using Xunit;

namespace Privenex.Tests.Part001
{
    public class LoginUtilsTests
    {
        [Fact]
        public void Login_ConClaveCorrecta_DevuelveDespachantesYClientes()
        {
            var usuario = LoginUtils.Login("despachante", "Clave123", "Privenex.AutomatizadorMaria.Web", null, null, null, null, null);
            Assert.Equal(new[] { "20000000001", "20123456786" }, usuario.Despachantes.Select(D => D.CUIT));
            Assert.Equal(1001, usuario.Clientes[0].NroCliente);
        }

        [Theory]
        [InlineData("despachante", "otra", "Privenex.AutomatizadorMaria.Web")]
        [InlineData("operador", "Clave456", "Privenex.AvisodeCargaApiNet")]
        [InlineData("nadie", "Clave123", "Privenex.AutomatizadorMaria.Web")]
        public void Login_ClaveIncorrectaOProyectoNoAutorizado_DevuelveNull(string usuario, string clave, string proyecto)
        {
            Assert.Null(LoginUtils.Login(usuario, clave, proyecto, null, null, null, null, null));
        }
    }

    public class ValidacionTests
    {
        [Theory]
        [InlineData("20000000001", true)]
        [InlineData("27111111117", true)]
        [InlineData("20000000002", false)]
        [InlineData("2000000000", false)]
        [InlineData("2000000000A", false)]
        public void Cuit_VerificaDigitoModulo11(string cuit, bool valido)
        {
            Assert.Equal(valido, Validation.isValidCuit(cuit));
        }

        [Theory]
        [InlineData("22777SIMI001202N", true)]
        [InlineData("23073TRM4002796L", true)]
        [InlineData("22777SIMI0012021", false)]
        [InlineData("22777SIMI001202", false)]
        public void Destinacion_AnioAduanaTipoNumeroYLetra(string despacho, bool valido)
        {
            Assert.Equal(valido, Validation.isValidDestinacion(despacho));
        }

        [Fact]
        public void Hash_MD5ySHA1EnHexadecimal()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", SeguridadUtils.ObtenerHashString("abc", MetodoHashEnum.MD5));
            Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", SeguridadUtils.ObtenerHashString(new byte[] { 97, 98, 99 }, MetodoHashEnum.SHA1));
        }
    }
}
