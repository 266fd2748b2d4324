using Privenex.Util;
using Privenex.Utilidades.General;
using Xunit;

namespace Privenex.Tests.Part001
{
    public class ValidacionTests
    {
        [Theory]
        [InlineData("20000000001", true)]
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
    }
}
