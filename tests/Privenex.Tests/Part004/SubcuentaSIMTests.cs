/*
 * Tests the SubcuentaSIM endpoints against the test database and the SMTP log. The first test
 * reads an importer's deposit notifications over two date windows. The second seeds one enabled
 * DatosConsultaDepositosSCM row and runs the processing endpoint twice. It checks that new
 * deposits are stored and mailed on the first run and not mailed on the second. Rows matching
 * Clave are deleted before and after that test, so each run starts with no stored deposits.
 */
using System;
using System.Linq;
using System.Net;
using Xunit;
using Db = Privenex.Tests.Part003.BaseDatos003;

namespace Privenex.Tests.Part004
{
    public class SubcuentaSIMTests
    {
        readonly Api api = new Api();
        /// <summary>
        /// WHERE fragment selecting the rows the processing test creates; setup, assertions and
        /// cleanup all share it.
        /// </summary>
        const string Clave = "AduanaRegistro = '777' AND CuitDespachante = '20000000001' AND CuitImportador = '20123456786'";

        [Fact]
        public void NotificacionesSubCuentaMaria_DevuelveLosDepositosDelImportador()
        {
            // Only the pending-balance flag and the start date vary; FechaHasta is today in
            // Registro004's date format.
            Func<string, string, object> pedido = (saldo, desde) => new { AduanaConexion = "777", AduanaRegistro = "777", CuitDespachante = "20000000001", CuitImportador = "20123456786", DepConSaldoPendiente = saldo, FechaDesde = desde, FechaHasta = Registro004.Fecha(DateTime.Today), TipoSubCuenta = "SIM" };
            // With N over 60 days, three deposits come back in this order.
            var todos = api.PostOk("api/SubcuentaSIM/setNotificacionesSubCuentaMaria", pedido("N", Registro004.Fecha(DateTime.Today.AddDays(-60))))["ListSubCuenta"];
            Assert.Equal(new[] { "0000123456", "0000123457", "0000120001" }, todos.Select(x => (string)x["NroDeposito"]).ToArray());
            // With S over 10 days, only deposit 0000123456 remains, with SaldoPendienteAfectacion
            // 120000.00.
            var conSaldo = api.PostOk("api/SubcuentaSIM/setNotificacionesSubCuentaMaria", pedido("S", Registro004.Fecha(DateTime.Today.AddDays(-10))))["ListSubCuenta"];
            Assert.Equal(new[] { "0000123456|120000.00" }, conSaldo.Select(x => x["NroDeposito"] + "|" + x["SaldoPendienteAfectacion"]).ToArray());

            // A start date given as 01-01-2024 yields 500. A body missing the other fields fails
            // validation with 400.
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/SubcuentaSIM/setNotificacionesSubCuentaMaria", pedido("N", "01-01-2024")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/SubcuentaSIM/setNotificacionesSubCuentaMaria", new { AduanaConexion = "777" }).StatusCode);
        }

        [Fact]
        public void ProcesarDatosConsultaDepositosSCM_GuardaYEnviaLosDepositosNuevosUnaSolaVez()
        {
            // A per-run address lets the SMTP log be searched for this run's mails only.
            string mail = Registro004.Marca() + "@importadora.example";
            Db.Escalar("DELETE FROM Depositos_SubCuenta WHERE " + Clave + "; DELETE FROM DatosConsultaDepositosSCM WHERE " + Clave);
            int id = Db.Insertar("DatosConsultaDepositosSCM", new { AduanaConexion = "777", AduanaRegistro = "777", CuitDespachante = "20000000001", CuitImportador = "20123456786", DepConSaldoPendiente = "N", TipoSubcuenta = "SIM", Habilitado = 1, DireccionEmail = mail });
            try
            {
                // Log length before the run; Desde reads only what was appended after this offset.
                long desde = Registro004.Largo("smtp.log");
                // The static Post with null credentials checks that an unauthenticated call gets
                // 401.
                Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/SubcuentaSIM/ProcesarDatosConsultaDepositosSCM", new { despacho = "Todos" }, null).StatusCode);
                Func<HttpStatusCode> correr = () => api.Post("api/SubcuentaSIM/ProcesarDatosConsultaDepositosSCM", new { despacho = "Todos" }).StatusCode;
                Assert.Equal(HttpStatusCode.OK, correr());
                // GROUP_CONCAT joins each deposit's number, payment means and amount, plus 1 when
                // FechaEnvioNotificacion is set, in number order. One string thus checks both
                // stored rows and that both were notified.
                Assert.Equal("0000123456|VEP|250000.00|1,0000123457|TRF|80000.00|1", Db.Escalar("SELECT GROUP_CONCAT(NumeroDeposito, '|', MedioDepositado, '|', Importe, '|', FechaEnvioNotificacion IS NOT NULL ORDER BY NumeroDeposito) FROM Depositos_SubCuenta WHERE " + Clave));
                // The consultation row gets its FechaUltimaConsulta stamped.
                Assert.NotEqual(DBNull.Value, Db.Escalar("SELECT FechaUltimaConsulta FROM DatosConsultaDepositosSCM WHERE Generadorid = @p0", id));
                string smtp = Registro004.Desde("smtp.log", desde);
                foreach (string nro in new[] { "0000123456", "0000123457" })
                    Assert.Contains("To: " + mail + "\nSubject: Notificacion de Nuevo Deposito Detectado  (Nro.Deposito: " + nro + ")", smtp);

                // On the second run, the deposits are already stored and must not be mailed again.
                desde = Registro004.Largo("smtp.log");
                Assert.Equal(HttpStatusCode.OK, correr());
                Assert.DoesNotContain(mail, Registro004.Desde("smtp.log", desde));
                // A despacho value of x is rejected with 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/SubcuentaSIM/ProcesarDatosConsultaDepositosSCM", new { despacho = "x" }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM Depositos_SubCuenta WHERE " + Clave + "; DELETE FROM DatosConsultaDepositosSCM WHERE " + Clave); }
        }
    }
}
