using System.Net;
using Privenex.AutoLoginV2.ClientLib;
using Xunit;

namespace Privenex.Tests.Part006
{
    /// <summary>AutoLoginV2Api contra el stand-in (127.0.0.1:5080, que la configuración da como autologinv2url).</summary>
    public class AutoLoginV2ApiTests
    {

        [Fact]
        public void KitMariaRegistro_DevuelveLaDireccionDelTokenKit()
        {
            var R = new AutoLoginV2Api().KitMariaRegistro("30712345671", "20123456786", "2.130", "Raul2024");
            Assert.Equal(HttpStatusCode.OK, R.ParsedResponse.StatusCode);
            Assert.StartsWith("/Login/KitMariaToken?token=", R.ParsedResponse.ResponseObject);
        }

        [Fact]
        public void KitDelegado_DevuelveLaDireccionDelTokenKit()
        {
            var R = new AutoLoginV2Api().KitDelegado("30712345671", "20123456786", "Raul2024");
            Assert.Equal(HttpStatusCode.OK, R.ParsedResponse.StatusCode);
            Assert.Contains("&sign=", R.ParsedResponse.ResponseObject);
        }

        [Fact]
        public void GetOperadoresComboKit_ListaLasEmpresasDelUsuario()
        {
            var R = new AutoLoginV2Api().GetOperadoresComboKit("20123456786", "Raul2024");
            Assert.Equal(HttpStatusCode.OK, R.ParsedResponse.StatusCode);
            Assert.Equal("DESPACHOS DEL SUR SRL", R.ParsedResponse.ResponseObject["30712345671"]);
            Assert.Equal(2, R.ParsedResponse.ResponseObject.Count);
        }

        [Fact]
        public void KitMariaRegistro_ClaveIncorrecta_DevuelveElErrorDelServicio()
        {
            var R = new AutoLoginV2Api().KitMariaRegistro("20123456786", "20123456786", "2.130", "otra");
            Assert.NotNull(R.WrappedException);
            Assert.Equal(HttpStatusCode.Unauthorized, R.ParsedResponse.StatusCode);
            Assert.Contains("Credenciales inválidas", R.ExceptionBodyText);
        }
    }
}
