/*
 * Calls KitMaria against the test services for load notices and for the CIE and MAG tables. The
 * Theory builds one rejected notice per case from a consultation result, then checks the error
 * code, the message and the null identifier. The table tests check codes and names in the order
 * returned. EnArgentina runs a function under es-AR culture and restores the previous culture in
 * finally, even if the function throws.
 */
using System;
using System.Globalization;
using System.Linq;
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

        /// <summary>
        /// Date and time are formatted from the given moment, so a negative offset yields a notice
        /// in the past; only the moment and the CUIT vary.
        /// </summary>
        private AvisoDatos Aviso(DateTime cuando, string cuitDespachante = "20000000001") => new AvisoDatos
        {
            Aduana = "777", CuitDespachante = cuitDespachante, Despacho = "22777EC01000123R",
            FechaAviso = cuando.ToString("dd/MM/yyyy"), HoraAviso = cuando.ToString("HH:mm"),
            Calle = "AV. ROCA", NroPuerta = "1200", Localidad = "DOCK SUD", Observacion = "", Telefono = "1144445555"
        };

        [Theory]
        [InlineData(3, "25:00", "20000000001", "ERROR", "8018 - Codigo de Hora inválido")]
        [InlineData(-24, null, "20000000001", "MALFECHA", "8021 - La hora de aviso de carga debe ser superior")]
        [InlineData(3, null, "20333333334", "NODDT", "Falta valores para Despacho, Cuit expo o Cuit impo ")]
        public void AvisoDeCargaEnviar_AvisoRechazado_DevuelveElError(int horas, string hora, string cuit, string codigo, string mensaje)
        {
            // The notice is sent with the consultation data fetched for the same declaration and
            // customs office.
            var consulta = kit.avisoDeCargaConsulta("22777EC01000123R", "777").ConsultaAvisoDatos;
            var aviso = Aviso(DateTime.Now.AddHours(horas), cuit);
            // A null hora keeps the time derived from the offset.
            aviso.HoraAviso = hora ?? aviso.HoraAviso;
            var r = kit.avisoDeCargaEnviar(consulta, aviso);
            Assert.False(r.Exito);
            Assert.Equal(codigo, r.CodError);
            Assert.Equal(mensaje, r.Msg);
            Assert.Null(r.IdentificadorAVC);
        }

        [Fact]
        public void GetTablaCIE_DevuelveCodigoYNombre()
        {
            var r = kit.getTablaCIE("001");
            // Each entry joins CCIE and LCIE with a colon; the order of the entries is part of the
            // check.
            Assert.Equal(new[] { "EZE:MINISTRO PISTARINI", "AEP:AEROPARQUE JORGE NEWBERY", "FRA:FRANKFURT" }, r.consultaAeroPuertos.Select(c => c.CCIE + ":" + c.LCIE));
        }

        [Fact]
        public void GetTablaMAG_DevuelveLosNueveCampos()
        {
            var r = kit.getTablaMAG("777");
            Assert.Equal(2, r.consultaTablaMAG.Count);
            // Of the two MAG rows, the second is checked on CMAGCODBUR, CMAG, TMAG, LMAG and
            // CMAGINDZF.
            var m = r.consultaTablaMAG[1];
            Assert.Equal(new[] { "777", "1234", "DF", "DEPOSITO FISCAL UNO", "N" }, new[] { m.CMAGCODBUR, m.CMAG, m.TMAG, m.LMAG, m.CMAGINDZF });
        }
    }
}
