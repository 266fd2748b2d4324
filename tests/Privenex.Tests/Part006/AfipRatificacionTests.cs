/*
 * Drives AfipRatificacion end to end against a running session manager and portal. Each test first
 * logs in through AfipSessionApi inside Modelo, then passes the resulting model to
 * TryRatificarDespacho or CanRatificar. It checks the result type, message and assigned channel
 * written back onto that model. The cases cover a successful ratification, an already ratified
 * declaration, another broker's declaration, a CUIT missing from the company combo, a company that
 * needs an agent type, and a login with no session. Ratifying changes server state, so the success
 * test depends on running against a server where its declaration is still pending.
 */
using System;
using System.Linq;
using System.Net;
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Scrap.AfipShared.CoreLib.Models;
using Privenex.Scrap.Ratificacion.CoreApp;
using Privenex.Scrap.SessionManager.Client;
using Xunit;

namespace Privenex.Tests.Part006
{
    /// <summary>
    /// AfipRatificacion contra los stand-ins (stubs/servers/standin.py): gestor de sesiones AFIP en 127.0.0.1:5080
    /// y portal https://serviciosadu.afip.gob.ar. Datos del stand-in: usuario 20123456786 (clave Raul2024) con las
    /// empresas 20123456786 (DESP) y 30712345671 (DESP, ATA); usuario 27234567891 (Maria2024) con 27234567891.
    /// La declaración 24001IC04000301D (de 27234567891) está pendiente en un stand-in recién iniciado.
    /// </summary>
    public class AfipRatificacionTests
    {

        const string Raul = "20123456786", Maria = "27234567891", Sur = "30712345671";

        /// <summary>
        /// Logs in first and asserts HTTP 200, so a failing session manager stops the test here
        /// rather than inside the ratification. The 16-character declaration number is sliced by
        /// position: 24001IC04000301D gives Anio 24, Aduana 001, TipoDeclaracion IC04, Secuencia
        /// 000301 and DigitoVerificador D. A shorter string makes Substring throw.
        /// </summary>
        static RatificacionModel Modelo(string Login, string Clave, string Despa, string Declaracion, string TipoAgente = null)
        {
            var Sesion = new AfipSessionApi().Login(Login, Clave);
            Assert.Equal(HttpStatusCode.OK, Sesion.ParsedResponse.StatusCode);
            return new RatificacionModel
            {
                CuitLogin = Login, PassLogin = Clave, CuitDespa = Despa, TipoAgente = TipoAgente,
                Anio = Declaracion.Substring(0, 2), Aduana = Declaracion.Substring(2, 3), TipoDeclaracion = Declaracion.Substring(5, 4),
                Secuencia = Declaracion.Substring(9, 6), DigitoVerificador = Declaracion.Substring(15),
            };
        }

        [Fact]
        public void TryRatificarDespacho_Pendiente_QuedaRatificadoConCanal()
        {
            // The login, password owner and broker are the same account, and the declaration
            // belongs to that account.
            var M = Modelo(Maria, "Maria2024", Maria, "24001IC04000301D");
            Assert.True(new AfipRatificacion().TryRatificarDespacho(M), M.ResultMessage);
            Assert.Equal(AfipScrapResultType.Ok_Login, M.ScrapResult);
            Assert.StartsWith("Ratificación exitosa", M.ResultMessage);
            Assert.Equal("VERDE", M.CanalAsignado);
        }

        [Fact]
        public void TryRatificarDespacho_YaRatificada_EsOkSinCanal()
        {
            // An already ratified declaration still returns true but leaves CanalAsignado null, so
            // a missing channel alone does not mean failure.
            var M = Modelo(Raul, "Raul2024", Raul, "24001IC04000102B");
            Assert.True(new AfipRatificacion().TryRatificarDespacho(M), M.ResultMessage);
            Assert.Equal(AfipScrapResultType.Ok_Login, M.ScrapResult);
            Assert.Contains("ya fue ratificada", M.ResultMessage);
            Assert.Null(M.CanalAsignado);
        }

        [Fact]
        public void TryRatificarDespacho_DeOtroDespachante_QuedaParaRevisar()
        {
            // This is the same declaration as the success test, but under a login that does not
            // own it; the result is a warning to check rather than a data error.
            var M = Modelo(Raul, "Raul2024", Raul, "24001IC04000301D");
            Assert.False(new AfipRatificacion().TryRatificarDespacho(M));
            Assert.Equal(AfipScrapResultType.Warnning_to_be_Checked, M.ScrapResult);
            Assert.Contains("NO pertenece al Despachante", M.ResultMessage);
        }

        [Fact]
        public void TryRatificarDespacho_CuitFueraDelComboEmpresa_EsWrongData()
        {
            // The broker CUIT is not among the login's companies, so the flow stops at company
            // selection with Wrong_Data and an exact message built from that CUIT.
            var M = Modelo(Raul, "Raul2024", Maria, "24001IC04000301D");
            Assert.False(new AfipRatificacion().TryRatificarDespacho(M));
            Assert.Equal(AfipScrapResultType.Wrong_Data, M.ScrapResult);
            Assert.Equal($"No se encontró el CUIT {Maria} en el combo", M.ResultMessage);
        }

        [Fact]
        public void TryRatificarDespacho_EmpresaConTipoAgenteSinTipoAgente_Falla()
        {
            // This company needs an agent type, but Modelo's TipoAgente defaults to null, so the
            // run ends as Control_Inicial_Pendiente.
            var M = Modelo(Raul, "Raul2024", Sur, "24073EC01000201C");
            Assert.False(new AfipRatificacion().TryRatificarDespacho(M));
            Assert.Contains("requiere tipo agente", M.ResultMessage);
            Assert.Equal(AfipScrapResultType.Control_Inicial_Pendiente, M.ScrapResult);
        }

        [Fact]
        public void SinSesion_GestorYPortalLoRechazan()
        {
            // CUIT sin sesión en el gestor: se corta antes de ir al portal
            var M = new RatificacionModel { CuitLogin = "20301112220", CuitDespa = "20301112220" };
            // No Modelo call is made here, so no login happens first and PassLogin stays null.
            Assert.False(new AfipRatificacion().TryRatificarDespacho(M));
            Assert.Equal("Failed to retrieve session info for 20301112220", M.ResultMessage);
            // el portal sin la cookie de una entrada responde "Fuera de Sesión"
            var Ex = Assert.Throws<InvalidOperationException>(() => new AfipRatificacion().GetMgenEntradaUsuarioExternoV2());
            Assert.Equal("Fuera de sesión.", Ex.Message);
        }

        [Fact]
        public void CanRatificar_EmpresaSinComboAgente()
        {
            var M = Modelo(Raul, "Raul2024", Raul, "24001IC04000102B");
            // CanRatificar reports the combos it finds without ratifying; sorting the values makes
            // the comparison independent of combo order.
            var R = new AfipRatificacion().CanRatificar(M);
            Assert.True(R.WasSuccessful, R.Remarks);
            Assert.False(R.RequiresPostComboAgente);
            Assert.Equal(new[] { Raul, Sur }, R.ComboEmpresaValues.Values.OrderBy(x => x));
            Assert.Null(R.ComboAgenteValues);
            Assert.Null(R.Remarks);
        }

        [Fact]
        public void CanRatificar_EmpresaConComboAgente_ListaTiposYAvisaElQueFalta()
        {
            // An agent type missing from the combo still counts as successful. The problem is
            // reported only through Remarks, alongside both available types keyed by their display
            // text.
            var M = Modelo(Raul, "Raul2024", Sur, "24073EC01000201C", "XYZ");
            var R = new AfipRatificacion().CanRatificar(M);
            Assert.True(R.RequiresPostComboAgente);
            Assert.True(R.WasSuccessful);
            Assert.Equal("DESP", R.ComboAgenteValues["Despachante de Aduana"]);
            Assert.Equal("ATA", R.ComboAgenteValues["Agente de Transporte Aduanero"]);
            Assert.Equal("No se encontró el tipo agente XYZ en el combo", R.Remarks);
        }
    }
}
