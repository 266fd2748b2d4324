using System;
using System.Globalization;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using Privenex.MyMaria.KitSock;
using Xunit;

namespace Privenex.Tests.Part005
{
    public class KitMariaTests
    {
        private readonly KitMaria kit = new KitMaria();

        internal static T EnArgentina<T>(Func<T> f)
        {
            var antes = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("es-AR");
            try { return f(); } finally { CultureInfo.CurrentCulture = antes; }
        }

        [Fact]
        public void GetCaratula_LeeLosCamposDeLaDeclaracion_YRechazaUnaInexistente()
        {
            var r = kit.getCaratula("22777SIMI001202N", "777", "20000000001");
            Assert.True(r.Exito);
            var c = r.Caratula;
            Assert.Equal(new[] { "22777SIMI001202N", "777", "20000000001", "20123456786", "OFIC", "V", "IMPO", "15/03/2022" },
                new[] { c.Despacho, c.Aduana, c.CuitDepachante, c.CuitImpoExpo, c.Estado, c.Canal, c.TipoOperacion, c.FechaOficializacion });

            var otra = kit.getCaratula("22777SIMI009999N", "777", "20000000001");
            Assert.False(otra.Exito);
            Assert.Equal("Destinacion inexistente: 22777SIMI009999N", otra.Msg);
        }

        [Fact]
        public void GetDeclaracionOficializada_DevuelveLaDeclaracionConSuAvisoDeCarga()
        {
            var r = kit.getDeclaracionOficializada("22777SIMI001202N", "777", "20000000001");
            Assert.True(r.Exito);
            Assert.Equal("22777SIMI001202N", r.DespachoOficializado.Despacho);
            Assert.Equal("16/03/2022 10:30", r.DespachoOficializado.FechaAVC);
        }

        [Fact]
        public void GetDeclaracionesOficializadas_FiltraPorFechaDespachanteYAduana()
        {
            var r = kit.getDeclaracionesOficializadas("01/03/2022", "31/03/2022", "20000000001", "777", null);
            Assert.True(r.Exito);
            Assert.Equal(new[] { "22777SIMI001202N", "22777EC01000123R" }, r.ListDespachosOficializados.Select(d => d.Despacho));
            Assert.Equal("EXPORTADORA NORTE SRL", r.ListDespachosOficializados[1].NombreImportador);
            Assert.Empty(kit.getDeclaracionesOficializadas("01/04/2022", "30/04/2022", "20000000001", "777", null).ListDespachosOficializados);
        }

        [Fact]
        public void AvisoDeCargaConsulta_DevuelveDatosDelAviso_YRechazaDespachoInvalido()
        {
            var r = kit.avisoDeCargaConsulta("22777EC01000123R", "777");
            Assert.True(r.Exito);
            var a = r.ConsultaAvisoDatos;
            Assert.Equal(new[] { "27111111117", "OFIC", "1234", "N" }, new[] { a.CuitImportador, a.EstadoOperacion, a.CodigoDeposito, a.Canal });

            Assert.Equal("Número de Despacho inválido.", kit.avisoDeCargaConsulta("22777EC0100012", "777").Msg);
        }

        private AvisoDatos Aviso(DateTime cuando, string cuitDespachante = "20000000001") => new AvisoDatos
        {
            Aduana = "777", CuitDespachante = cuitDespachante, Despacho = "22777EC01000123R",
            FechaAviso = cuando.ToString("dd/MM/yyyy"), HoraAviso = cuando.ToString("HH:mm"),
            Calle = "AV. ROCA", NroPuerta = "1200", Localidad = "DOCK SUD", Observacion = "", Telefono = "1144445555"
        };

        [Fact]
        public void AvisoDeCargaEnviar_AvisoValido_DevuelveIdentificadorQueMariaRegistra()
        {
            var consulta = kit.avisoDeCargaConsulta("22777EC01000123R", "777").ConsultaAvisoDatos;
            var cuando = DateTime.Now.AddHours(3);
            var r = kit.avisoDeCargaEnviar(consulta, Aviso(cuando));
            Assert.True(r.Exito, r.Msg);
            Assert.Matches(@"^\d\d777AVC\d{6}$", r.IdentificadorAVC);

            var registrada = kit.getDeclaracionesOficializadas("15/03/2022", "15/03/2022", "20000000001", "777", "27111111117").ListDespachosOficializados.Single();
            Assert.Equal(r.IdentificadorAVC, registrada.IdentificadorAVC);
            Assert.Equal(cuando.ToString("dd/MM/yyyy HH:mm"), registrada.FechaAVC);
        }

        [Theory]
        [InlineData(3, "25:00", "20000000001", "ERROR", "8018 - Codigo de Hora inválido")]
        [InlineData(-24, null, "20000000001", "MALFECHA", "8021 - La hora de aviso de carga debe ser superior")]
        [InlineData(3, null, "20333333334", "NODDT", "Falta valores para Despacho, Cuit expo o Cuit impo ")]
        public void AvisoDeCargaEnviar_AvisoRechazado_DevuelveElError(int horas, string hora, string cuit, string codigo, string mensaje)
        {
            var consulta = kit.avisoDeCargaConsulta("22777EC01000123R", "777").ConsultaAvisoDatos;
            var aviso = Aviso(DateTime.Now.AddHours(horas), cuit);
            aviso.HoraAviso = hora ?? aviso.HoraAviso;
            var r = kit.avisoDeCargaEnviar(consulta, aviso);
            Assert.False(r.Exito);
            Assert.Equal(codigo, r.CodError);
            Assert.Equal(mensaje, r.Msg);
            Assert.Null(r.IdentificadorAVC);
        }

        [Fact]
        public void GetCancelacionSaldos_DevuelveElSaldoDelSubitem_YRechazaItemSinSaldo()
        {
            var r = kit.getCancelacionSaldos(new ConsultaCancelacion("777", "22777SIMI001202N", 2, 1));
            Assert.True(r.Exito);
            var c = r.CancelacionDatos;
            Assert.Equal(new[] { "8473.30.99.000K", "S", "50", "20", "20123456786" }, new[] { c.NCM, c.TieneSubItem, c.DisponibleItem, c.DisponibleSubItem, c.CuitImportador });

            Assert.False(kit.getCancelacionSaldos(new ConsultaCancelacion("777", "22777SIMI001202N", 9, 0)).Exito);
        }

        [Fact]
        public void GetSubCuentasMaria_DevuelveDepositosDelPeriodo_YSoloConSaldoSiSePide()
        {
            var datos = new SubCuentaDatos
            {
                AduanaRegistro = "777", TipoSubcuenta = "SIM", CuitImportador = "20123456786", CuitDespachante = "20000000001",
                FechaDesde = DateTime.Today.AddDays(-10).ToString("dd/MM/yyyy"), FechaHasta = DateTime.Today.ToString("dd/MM/yyyy"), DepConSaldoPendiente = "N"
            };
            var r = kit.getSubCuentasMaria("777", datos);
            Assert.True(r.Exito);
            Assert.Equal(new[] { "0000123456", "0000123457" }, r.ListSubCuenta.Select(s => s.NroDeposito));
            Assert.Equal(DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy"), r.ListSubCuenta[0].FechaAcreditacion);

            datos.DepConSaldoPendiente = "S";
            Assert.Equal(new[] { "120000.00" }, kit.getSubCuentasMaria("777", datos).ListSubCuenta.Select(s => s.SaldoPendienteAfectacion));
        }

        [Fact]
        public void GetConsultaGarantias_DevuelveLasGarantias_YRechazaCuitInvalido()
        {
            var b = new BusquedaGarantias { FechaDesde = "01/01/2022", FechaHasta = "31/12/2022", CuitImpoExpo = "20123456786", CuitDespa = "20000000001", Aduana = "777", Disponibilidad = "N" };
            var r = EnArgentina(() => kit.getConsultaGarantias(b));
            Assert.True(r.Exito, r.Msg);
            Assert.Equal(new[] { "22777GARA000010X", "22777GARA000011Y" }, r.ConsultaGarantias.Select(g => g.NroGarantia));
            var g0 = r.ConsultaGarantias[0];
            Assert.Equal(new[] { "40000.00", "60000.00", "DOL", "ASEGURADORA CAUCION SA" }, new[] { g0.TotalAfectado, g0.TotalDisponible, g0.Moneda, g0.NombreGarante });

            b.CuitImpoExpo = "20123456787";
            var rechazo = EnArgentina(() => kit.getConsultaGarantias(b));
            Assert.False(rechazo.Exito);
            Assert.Equal("Cuit Impo/Expo inválido.", rechazo.Msg);
        }

        [Fact]
        public void GetConsultaDeBultos_DevuelveLosBultosDelManifiesto()
        {
            var r = kit.getConsultaDeBultos("22001MANI000321A", "ARBUE", "MSCU1234567", "001");
            Assert.True(r.Exito);
            var b = r.consultaBultos;
            Assert.Equal(new[] { "CONT", "2", "18500.50", "MSCU7654321", "0" }, new[] { b.CodigoEmbalaje, b.CantidadTotal, b.PesoVolumen, b.NroDeBulto, b.CantSobFaltantes });
        }

        [Fact]
        public void GetConsultaManifiesto_DevuelveLosManifiestosDelDocumento_YNingunoSiNoExiste()
        {
            var r = kit.getConsultaManifiesto("ARBUE", "MSCU1234567", "001");
            Assert.True(r.Exito);
            Assert.Equal(new[] { "22001MANI000321A:S:5678", "22001MANI000322B:N:1234" },
                r.consultaManifiesto.Select(m => m.Manifiesto + ":" + m.CierreIngresoDeposito + ":" + m.Deposito));
            Assert.Equal("AGENCIA MARITIMA SUR SA", r.consultaManifiesto[0].NombreAgenteTranspore);

            var vacio = kit.getConsultaManifiesto("ARBUE", "NOEXISTE", "001");
            Assert.True(vacio.Exito);
            Assert.Empty(vacio.consultaManifiesto);
        }

        [Fact]
        public void GetTablaPOR_SeparaLosCamposPorArroba()
        {
            var r = kit.getTablaPOR("001");
            Assert.Equal(3, r.consultaPuertos.Count);
            var jakarta = r.consultaPuertos.Single(p => p.LPOR.Contains("JAKARTA"));
            Assert.Equal(new[] { "IDJKT", "ID", "001" }, new[] { jakarta.CPOR, jakarta.CPORPAY, jakarta.ADUANA });
        }

        [Fact]
        public void GetTablaCIE_DevuelveCodigoYNombre()
        {
            var r = kit.getTablaCIE("001");
            Assert.Equal(new[] { "EZE:MINISTRO PISTARINI", "AEP:AEROPARQUE JORGE NEWBERY", "FRA:FRANKFURT" }, r.consultaAeroPuertos.Select(c => c.CCIE + ":" + c.LCIE));
        }

        [Fact]
        public void GetTablaMAG_DevuelveLosNueveCampos()
        {
            var r = kit.getTablaMAG("777");
            Assert.Equal(2, r.consultaTablaMAG.Count);
            var m = r.consultaTablaMAG[1];
            Assert.Equal(new[] { "777", "1234", "DF", "DEPOSITO FISCAL UNO", "N" }, new[] { m.CMAGCODBUR, m.CMAG, m.TMAG, m.LMAG, m.CMAGINDZF });
        }

        // Necesita los stand-ins de stubs/servers (sesiones AFIP en :5000, kit login en :4000, licencias en :9275).
        [Fact]
        public void LoginMaria_PasaSesionYKit_YTerminaEnLaLicenciaRechazada()
        {
            var log = new MemoryAppender();
            var logger = (log4net.Repository.Hierarchy.Logger)Privenex.Util.Log.MyLog.getLog("PrivenexMyMariaKitSock").Logger;
            var nivel = logger.Level;
            logger.Repository.Configured = true;
            logger.Level = Level.Debug;
            logger.AddAppender(log);
            try
            {
                Assert.Null(kit.loginMaria("20123456786", "Raul2024", "20123456786", "001"));
                var mensajes = log.GetEvents().Select(e => e.RenderedMessage).ToList();
                Assert.Contains(mensajes, m => m.StartsWith("Error validando licencia en privenex 2000."));
                Assert.DoesNotContain(mensajes, m => m.Contains("Exception"));
            }
            finally
            {
                logger.RemoveAppender(log);
                logger.Level = nivel;
            }
        }
    }
}
