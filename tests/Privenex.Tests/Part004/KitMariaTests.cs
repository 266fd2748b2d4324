/*
 * Tests the KitMaria routes end to end. Registro004 reads from a given byte offset in the SMTP and
 * license log files, so a test can take the file length, call the API, and then see only what that
 * call wrote. Tests that write to the database tag their rows with a fresh Marca value or a random
 * CUIT. They delete by that tag in finally blocks, so concurrent or earlier runs do not mix rows.
 * Dates sent in request bodies use the dd/MM/yyyy text from Fecha.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;
using Db = Privenex.Tests.Part003.BaseDatos003;

namespace Privenex.Tests.Part004
{
    /// <summary>Lo que los stand-ins escriben en su registro (SMTP, servidor de licencias) a partir de una posicion.</summary>
    static class Registro004
    {
        /// <summary>
        /// The directory comes from PRIVENEX_STANDIN_DIR, or the fixed default when it is unset.
        /// File names are appended straight after the trailing "/log/".
        /// </summary>
        static readonly string Dir = (Environment.GetEnvironmentVariable("PRIVENEX_STANDIN_DIR") ?? "/var/lib/privenex-standin") + "/log/";
        /// <summary>
        /// Returns the current byte length, which callers pass later as the offset to Desde.
        /// </summary>
        public static long Largo(string archivo) { return new FileInfo(Dir + archivo).Length; }
        public static string Desde(string archivo, long desde)
        {
            // FileShare.ReadWrite lets the file be opened for reading while another process still
            // has it open for writing.
            using (var f = new FileStream(Dir + archivo, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // The offset is in bytes, so reading starts exactly where the file ended when
                // Largo was called.
                f.Seek(desde, SeekOrigin.Begin);
                return new StreamReader(f).ReadToEnd();
            }
        }
        /// <summary>
        /// Always day/month/year with two-digit day and month; 5 February 2024 gives "05/02/2024".
        /// </summary>
        public static string Fecha(DateTime d) { return d.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture); }
        /// <summary>
        /// "t" plus the first 10 hex digits of a new GUID, 11 characters in all, used to tag rows
        /// and mail addresses for one test.
        /// </summary>
        public static string Marca() { return "t" + Guid.NewGuid().ToString("N").Substring(0, 10); }
        public static string Texto(System.Net.Http.HttpResponseMessage r) { return r.Content.ReadAsStringAsync().Result; }
    }

    public class KitMariaTests
    {
        readonly Api api = new Api();
        /// <summary>
        /// Three despacho numbers reused across tests. The tests expect Sim and Ec to exist under
        /// customs code 777, and Canc to be answered as cancelled during reprocessing.
        /// </summary>
        const string Sim = "22777SIMI001202N", Ec = "22777EC01000123R", Canc = "22001IC04000045K";
        /// <summary>
        /// A body with no manifiesto. getConsultaManifiesto accepts it, and getConsultaDeBultos
        /// must reject it with 400.
        /// </summary>
        static readonly object Puerto = new { puerto = "ARBUE", documentoTransporte = "MSCU1234567", aduana = "001" };

        [Fact]
        public void Dummy_DevuelveLaTablaPORFiltradaPorJakarta()
        {
            Assert.Equal("////IDJKT JAKARTA ID", (string)api.PostOk("api/KitMaria/Dummy"));
        }

        [Fact]
        public void Caratula_YDeclaracionesOficializadas_DesdeMaria()
        {
            // Answers come wrapped in an object, here under "Caratula".
            var c = api.PostOk("api/KitMaria/getCaratula", new { despacho = Sim, aduana = "777", cuitDespachante = "20000000001" })["Caratula"];
            Assert.Equal(new[] { "OFIC", "20123456786", "IMPO", "15/03/2022" }, new[] { (string)c["Estado"], (string)c["CuitImpoExpo"], (string)c["TipoOperacion"], (string)c["FechaOficializacion"] });
            var d = api.PostOk("api/KitMaria/getDeclaracionOficializada", new { despacho = Sim, aduana = "777", cuitDespachante = "20000000001" })["DespachoOficializado"];
            Assert.Equal("IMPORTADORA DEL SUR SA", (string)d["NombreImportador"]);
            // Two digits, then the customs code 777, "AVC" and six digits.
            Assert.Matches(@"^\d\d777AVC\d{6}$", (string)d["IdentificadorAVC"]);
            var l = api.PostOk("api/KitMaria/getDeclaracionesOficializadas", new { FechaDesde = "01/03/2022", FechaHasta = "31/03/2022", cuitDespachante = "20000000001", aduana = "777" });
            // The list must hold exactly Sim and Ec for March 2022, in that order.
            Assert.Equal(new[] { Sim, Ec }, l["ListDespachosOficializados"].Select(x => (string)x["Despacho"]).ToArray());

            // An unknown despacho answers 200 with a plain JSON string, not an error status.
            Assert.Equal("Destinacion inexistente: 22777SIMI009999N", (string)api.PostOk("api/KitMaria/getCaratula", new { despacho = "22777SIMI009999N", aduana = "777", cuitDespachante = "20000000001" }));
            // A body with only FechaDesde lacks the required fields and must give 400.
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/getDeclaracionesOficializadas", new { FechaDesde = "01/03/2022" }).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/KitMaria/getCaratula", new { despacho = Sim }, null).StatusCode);
        }

        [Fact]
        public void AvisoDeCarga_Aduana777_SeConsultaSeEnviaYSeGuarda()
        {
            var a = api.PostOk("api/KitMaria/avisoDeCargaConsulta", new { despacho = Ec, aduana = "777" })["ConsultaAvisoDatos"];
            Assert.Equal(new[] { "27111111117", "OFIC", "1234" }, new[] { (string)a["CuitImportador"], (string)a["EstadoOperacion"], (string)a["CodigoDeposito"] });
            // A despacho that is too short still answers 200, with the error text in Msg.
            Assert.Equal("Número de Despacho inválido.", (string)api.PostOk("api/KitMaria/avisoDeCargaConsulta", new { despacho = "22777EC0100", aduana = "777" })["Msg"]);

            string m = Registro004.Marca();
            // Builds the send body so the two attempts below differ only in the date. Observacion
            // carries the mark so the saved rows can be found and deleted.
            Func<DateTime, object> aviso = f => new { Aduana = "777", CuitDespachante = "20000000001", despacho = Ec, FechaAviso = Registro004.Fecha(f), HoraAviso = "10:00", Calle = "Av. Roca", NroPuerta = "742", Localidad = "CABA", Observacion = m, Telefono = "1144445555" };
            try
            {
                // Tomorrow's date is accepted, and the returned AVC code is the one stored as
                // CodigoRta.
                string avc = (string)api.PostOk("api/KitMaria/avisoDeCargaEnviar", aviso(DateTime.Today.AddDays(1)));
                Assert.Matches(@"^\d\d777AVC\d{6}$", avc);
                Assert.Equal("Envio ok", Db.Escalar("SELECT Estado FROM AvisosdeCarga WHERE Observacion = @p0 AND CodigoRta = @p1", m, avc));

                // Yesterday's date must fail with 500, a body containing 8021, and a row in
                // AvisosdeCargaNoExitosos with Origen "Manual".
                var r = api.Post("api/KitMaria/avisoDeCargaEnviar", aviso(DateTime.Today.AddDays(-1)));
                Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
                Assert.Contains("8021", Registro004.Texto(r));
                Assert.Equal("Manual", Db.Escalar("SELECT Origen FROM AvisosdeCargaNoExitosos WHERE Observacion = @p0 AND MotivoRechazoAviso LIKE '8021%'", m));
                // A body missing the address and date fields must give 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/avisoDeCargaEnviar", new { Aduana = "777", despacho = Ec }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM AvisosdeCarga WHERE Observacion = @p0; DELETE FROM AvisosdeCargaNoExitosos WHERE Observacion = @p0", m); }
        }

        [Fact]
        public void AvisoDeCarga_OtraAduana_PasaPorElLoginMaria_YSeDetieneEnLaLicencia()
        {
            // Aduana 001 instead of 777 takes another path, whose progress is seen only in
            // standin.log, so the test reads from the current end of that file.
            long desde = Registro004.Largo("standin.log");
            var r = api.Post("api/KitMaria/avisoDeCargaEnviar", new { Aduana = "001", CuitDespachante = "20123456786", despacho = Canc, FechaAviso = Registro004.Fecha(DateTime.Today.AddDays(1)), HoraAviso = "10:00", Calle = "C", NroPuerta = "1", Localidad = "L", Observacion = "licencia", Telefono = "1" });
            Assert.Equal(HttpStatusCode.InternalServerError, r.StatusCode);
            // The license step must be reached with the despachante CUIT and customs code 001,
            // while the call itself answers 500.
            Assert.Contains("[licencia:9275] CONN!20123456786!001!", Registro004.Desde("standin.log", desde));
            // Since the call failed, no aviso row may exist for this CUIT and despacho.
            Assert.Equal(0L, Convert.ToInt64(Db.Escalar("SELECT COUNT(*) FROM AvisosdeCarga WHERE CuitDespachante = '20123456786' AND Despacho = @p0", Canc)));
        }

        [Fact]
        public void LoginMariaDelegado_PasaPorSessionManagerYKit_YTerminaEnLaLicencia()
        {
            long desde = Registro004.Largo("standin.log");
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/KitMaria/loginMariaDelegado", new { cuitDespa = "20123456786", aduana = "001" }).StatusCode);
            string log = Registro004.Desde("standin.log", desde);
            // The delegated login must pass through this registration path with the same CUIT as
            // login and despachante before reaching the license step.
            Assert.Contains("/Login/KitMariaRegistro?CuitLogin=20123456786&CuitDespa=20123456786", log);
            Assert.Contains("[licencia:9275] CONN!20123456786!001!", log);
            // A body without aduana must give 400.
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/loginMariaDelegado", new { cuitDespa = "20123456786" }).StatusCode);
        }

        [Fact]
        public void AvisosHistoricosYActivos_LeenLoGuardado()
        {
            // "209" plus eight random digits gives an 11-digit CUIT, which isolates these rows
            // from other tests.
            string cuit = "209" + new Random().Next(10000000, 99999999);
            // Inserts an aviso dated dias days ahead, with CodigoRta "AVC" + dias (5 gives
            // "AVC5"). A non-null cancel sets FechaConsultaCancelacion to today.
            Func<string, int, string, int> fila = (desp, dias, cancel) => Db.Insertar("AvisosdeCarga", new { Creadoel = DateTime.Now, CuitDespachante = cuit, Despacho = desp, FechaAviso = DateTime.Today.AddDays(dias), HoraAviso = "09:30", Calle = "C", Estado = "Envio ok", CodigoRta = "AVC" + dias, FechaConsultaCancelacion = cancel == null ? (DateTime?)null : DateTime.Today });
            try
            {
                // Two avisos for despacho 1, one for despacho 2, and one for despacho 3 that is
                // marked as cancelled.
                fila("22777TEST000001A", 5, null); fila("22777TEST000001A", 6, null); fila("22777TEST000002B", 7, null); fila("22777TEST000003C", 8, "S");
                var h = api.PostOk("api/KitMaria/getAvisosdeCargaHistorico", new { CuitDespachante = cuit, Despacho = "22777TEST000001A" });
                // The history for despacho 1 must list both avisos, with the later date first:
                // AVC6, then AVC5.
                Assert.Equal(new[] { "AVC6|Envio ok", "AVC5|Envio ok" }, h.Select(x => x["CodigoRta"] + "|" + x["Estado"]).ToArray());
                var a = api.PostOk("api/KitMaria/getAvisosdeCargaActivos", new { cuitDespachante = cuit });
                // The active list must leave out the cancelled despacho 3, keep only AVC6 for
                // despacho 1, and order by date from the latest: AVC7, then AVC6.
                Assert.Equal(new[] { "22777TEST000002B|AVC7", "22777TEST000001A|AVC6" }, a.Select(x => x["despacho"] + "|" + x["CodigoRta"]).ToArray());
                // History without Despacho must give 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/getAvisosdeCargaHistorico", new { CuitDespachante = cuit }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM AvisosdeCarga WHERE CuitDespachante = @p0", cuit); }
        }

        [Fact]
        public void ProcesarAvisosAVencer_ReenviaLosVigentes_YCancelaLosDespachosCancelados()
        {
            string m = Registro004.Marca();
            // Rows are dated 23 hours back, using that moment's date and HH:mm time.
            var hace = DateTime.Now.AddHours(-23);
            // All rows share the mark in Observacion, and the returned Generadorid lets single
            // rows be checked afterwards.
            Func<string, string, string, int> fila = (cuit, desp, loc) => Db.Insertar("AvisosdeCarga", new { Creadoel = hace, CuitDespachante = cuit, Despacho = desp, FechaAviso = hace.Date, HoraAviso = hace.ToString("HH:mm"), Calle = "C", NroPuerta = "1", Localidad = loc, Telefono = "1", Observacion = m, Estado = "Envio ok", CodigoRta = "X" });
            try
            {
                // vigente uses a despacho with Localidad set. cancelado uses the Canc despacho
                // under another CUIT.
                int vigente = fila("20000000001", Sim, "CABA"), cancelado = fila("20333333334", Canc, "CABA");
                // Null Localidad is expected to make the resend of this row fail.
                fila("20000000001", Ec, null);
                Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/KitMaria/ProcesarAvisosAVencer", new { despacho = "Todos" }, null).StatusCode);
                Assert.Equal("Todo OK", (string)api.PostOk("api/KitMaria/ProcesarAvisosAVencer", new { despacho = "Todos" }));
                // Exactly one new row for Sim must appear after the original (higher Generadorid).
                // It must carry a CodigoRta of two characters followed by "777AVC", and a date and
                // time more than two hours after the database's NOW().
                Assert.Equal(1L, Convert.ToInt64(Db.Escalar("SELECT COUNT(*) FROM AvisosdeCarga WHERE Observacion = @p0 AND Despacho = @p1 AND Generadorid > @p2 AND CodigoRta LIKE '__777AVC%' AND TIMESTAMP(FechaAviso, HoraAviso) > NOW() + INTERVAL 2 HOUR", m, Sim, vigente)));
                // The row for the cancelled despacho must get FechaConsultaCancelacion filled.
                Assert.NotEqual(DBNull.Value, Db.Escalar("SELECT FechaConsultaCancelacion FROM AvisosdeCarga WHERE Generadorid = @p0", cancelado));
                // The failed row must be logged with Origen "Automatico" and the Localidad
                // message, joined by "|".
                Assert.Equal("Automatico|Localidad - Debe ingresar un valor.", Db.Escalar("SELECT CONCAT(Origen, '|', MotivoRechazoAviso) FROM AvisosdeCargaNoExitosos WHERE Observacion = @p0 AND Despacho = @p1", m, Ec));
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/ProcesarAvisosAVencer", new { despacho = Sim }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM AvisosdeCarga WHERE Observacion = @p0; DELETE FROM AvisosdeCargaNoExitosos WHERE Observacion = @p0", m); }
        }

        [Fact]
        public void ConsultaManifiesto_DevuelveYGuardaLosManifiestos()
        {
            // The start point comes from the database clock, less one second, so the FechaConsulta
            // comparisons do not depend on the test machine's time.
            var desde = Db.Escalar("SELECT NOW() - INTERVAL 1 SECOND");
            var l = api.PostOk("api/KitMaria/getConsultaManifiesto", Puerto)["consultaManifiesto"];
            // Each manifest comes with CierreIngresoDeposito "S" or "N". 000321A is closed and
            // 000322B is open, which the notification tests below rely on.
            Assert.Equal(new[] { "22001MANI000321A|S", "22001MANI000322B|N" }, l.Select(x => x["Manifiesto"] + "|" + x["CierreIngresoDeposito"]).ToArray());
            // The call must store one ConsultaManifiesto row per returned manifest, two here.
            Assert.Equal(2L, Convert.ToInt64(Db.Escalar("SELECT COUNT(*) FROM ConsultaManifiesto WHERE DocumentoTransporte = 'MSCU1234567' AND FechaConsulta >= @p0", desde)));
            // An unknown document must give an empty list, not an error.
            Assert.Empty(api.PostOk("api/KitMaria/getConsultaManifiesto", new { puerto = "ARBUE", documentoTransporte = "NOEXISTE", aduana = "001" })["consultaManifiesto"]);
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/getConsultaManifiesto", new { puerto = "ARBUE" }).StatusCode);
            Db.Escalar("DELETE FROM ConsultaManifiesto WHERE DocumentoTransporte = 'MSCU1234567' AND FechaConsulta >= @p0", desde);
        }

        [Fact]
        public void NotificacionCierreIngresoDeposito_SeAltaListaYBorra()
        {
            string m = Registro004.Marca() + "@despachos.example";
            // Registers a closing notice for the given manifest and email, and returns the answer
            // text.
            Func<string, string, string> alta = (man, mail) => (string)api.PostOk("api/KitMaria/setNotificacionCierreIngresoDeposito", new { puerto = "ARBUE", documentoTransporte = "MSCU1234567", aduana = "001", manifiesto = man, cuitDespachante = "20000000001", email = mail });
            try
            {
                Assert.Equal("Ingreso de Notificacion Correcta", alta("22001MANI000322B", m));
                // A second address for the same manifest is also accepted.
                Assert.Equal("Ingreso de Notificacion Correcta", alta("22001MANI000322B", "otro." + m));
                Assert.Equal("Manifiesto 22001MANI000321A CierreIngreso:S", alta("22001MANI000321A", m));
                Assert.Equal("Error ingresando la notificacion Manifiesto No Encontrado", alta("22001MANI000999Z", m));
                // EndsWith(m) matches both m and "otro." + m, and leaves out other tests' rows.
                var mias = api.PostOk("api/KitMaria/getNotificacionCierreIngresoDepositoTodas").Where(x => ((string)x["EmailDestinatario"]).EndsWith(m)).ToList();
                Assert.Equal(new[] { m, "otro." + m }, mias.Select(x => (string)x["EmailDestinatario"]).ToArray());
                // Deletes the first of the two by its generadorid, leaving one row (checked next).
                Assert.Equal("Eliminacion de Notificacion Correcta", (string)api.PostOk("api/KitMaria/DelNotificacionCierreIngresoDeposito", new { generadorid = (int)mias[0]["generadorid"] }));
                Assert.Equal(1L, Convert.ToInt64(Db.Escalar("SELECT COUNT(*) FROM NotificacionCierreIngresoDeposito WHERE email LIKE CONCAT('%', @p0)", m)));
                // A non-numeric generadorid must give 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/DelNotificacionCierreIngresoDeposito", new { generadorid = "uno" }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM NotificacionCierreIngresoDeposito WHERE email LIKE CONCAT('%', @p0)", m); }
        }

        [Fact]
        public void ProcesarNotificacionesCierreIngresoDeposito_FechaYEnviaLosCerrados()
        {
            string m = Registro004.Marca();
            // The address is manifest + "." + mark, so the SMTP log can be checked for each
            // manifest separately.
            Func<string, int> fila = man => Db.Insertar("NotificacionCierreIngresoDeposito", new { CuitDespachante = "20000000001", Puerto = "ARBUE", DocumentoTransporte = "MSCU1234567", Aduana = "001", Manifiesto = man, Estado = 1, email = man + "." + m + "@despachos.example" });
            try
            {
                int cerrado = fila("22001MANI000321A"), abierto = fila("22001MANI000322B");
                long desde = Registro004.Largo("smtp.log");
                Assert.Equal(HttpStatusCode.Unauthorized, Api.Post("api/KitMaria/ProcesarNotificacionesCierreIngresoDeposito", new { despacho = "Todos" }, null).StatusCode);
                Assert.Equal(HttpStatusCode.OK, api.Post("api/KitMaria/ProcesarNotificacionesCierreIngresoDeposito", new { despacho = "Todos" }).StatusCode);
                // Only the closed manifest gets FechaCierreIngresoDeposito. The open one stays
                // NULL.
                Assert.NotEqual(DBNull.Value, Db.Escalar("SELECT FechaCierreIngresoDeposito FROM NotificacionCierreIngresoDeposito WHERE Generadorid = @p0", cerrado));
                Assert.Equal(DBNull.Value, Db.Escalar("SELECT FechaCierreIngresoDeposito FROM NotificacionCierreIngresoDeposito WHERE Generadorid = @p0", abierto));
                string smtp = Registro004.Desde("smtp.log", desde);
                // To and Subject must be adjacent lines separated by "\n", with the manifest in
                // both.
                Assert.Contains("To: 22001MANI000321A." + m + "@despachos.example\nSubject: Notificacion de Documentos de Transporte (Manifiesto: 22001MANI000321A)", smtp);
                // No mail may go to the open manifest's address.
                Assert.DoesNotContain("22001MANI000322B." + m, smtp);
                Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/ProcesarNotificacionesCierreIngresoDeposito", new { despacho = "x" }).StatusCode);
            }
            finally { Db.Escalar("DELETE FROM NotificacionCierreIngresoDeposito WHERE email LIKE CONCAT('%', @p0, '%')", m); }
        }

        [Fact]
        public void ConsultaDeBultos_DevuelveYGuardaLosBultos()
        {
            var desde = Db.Escalar("SELECT NOW() - INTERVAL 1 SECOND");
            var b = api.PostOk("api/KitMaria/getConsultaDeBultos", new { manifiesto = "22001MANI000322B", puerto = "ARBUE", documentoTransporte = "MSCU1234567", aduana = "001" })["consultaBultos"];
            // All values are read back as strings, so the weight must serialize as "620.00".
            Assert.Equal(new[] { "CAJA", "40", "15", "620.00" }, new[] { (string)b["CodigoEmbalaje"], (string)b["CantidadTotal"], (string)b["CantidadParcial"], (string)b["PesoVolumen"] });
            // The latest row stored since the start must hold NroDeBulto "1-40", matching
            // CantidadTotal 40.
            Assert.Equal("1-40", Db.Escalar("SELECT NroDeBulto FROM ConsultaBultos WHERE Manifiesto = '22001MANI000322B' AND FechaConsulta >= @p0 ORDER BY Generadorid DESC LIMIT 1", desde));
            // An unknown manifest answers 200 with the plain string "ERROR".
            Assert.Equal("ERROR", (string)api.PostOk("api/KitMaria/getConsultaDeBultos", new { manifiesto = "22001MANI000999Z", puerto = "ARBUE", documentoTransporte = "MSCU1234567", aduana = "001" }));
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/getConsultaDeBultos", Puerto).StatusCode);
            Db.Escalar("DELETE FROM ConsultaBultos WHERE DocumentoTransporte = 'MSCU1234567' AND FechaConsulta >= @p0", desde);
        }

        [Fact]
        public void SubCuentasGarantiasYCancelaciones_DesdeMaria()
        {
            // The range runs from 10 days ago to today, in dd/MM/yyyy.
            string hoy = Registro004.Fecha(DateTime.Today), antes = Registro004.Fecha(DateTime.Today.AddDays(-10));
            var s = api.PostOk("api/KitMaria/getSubCuentasMaria", new { AduanaConexion = "777", AduanaRegistro = "777", CuitDespachante = "20000000001", CuitImportador = "20123456786", DepConSaldoPendiente = "N", FechaDesde = antes, FechaHasta = hoy, TipoSubCuenta = "SIM" });
            Assert.Equal(new[] { "0000123456", "0000123457" }, s["ListSubCuenta"].Select(x => (string)x["NroDeposito"]).ToArray());
            // An unparsable FechaDesde ("ayer") must give 500, not 400.
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/KitMaria/getSubCuentasMaria", new { AduanaConexion = "777", AduanaRegistro = "777", CuitDespachante = "20000000001", FechaDesde = "ayer", FechaHasta = hoy }).StatusCode);

            var g = api.PostOk("api/KitMaria/getBusquedaGarantias", new { aduana = "777", cuitDespachante = "20000000001", FechaDesde = "01/01/2022", FechaHasta = "31/12/2022", Disponibilidad = "N", cuitImpoExpo = "20123456786" });
            // TotalDisponible must serialize with two decimals, including "0.00".
            Assert.Equal(new[] { "22777GARA000010X|60000.00", "22777GARA000011Y|0.00" }, g["ConsultaGarantias"].Select(x => x["NroGarantia"] + "|" + x["TotalDisponible"]).ToArray());
            // A short CUIT answers 200 with a message string rather than an error status.
            Assert.Equal("Cuit Despachante inválido.", (string)api.PostOk("api/KitMaria/getBusquedaGarantias", new { aduana = "777", cuitDespachante = "2000", FechaDesde = "01/01/2022", FechaHasta = "31/12/2022", Disponibilidad = "N", cuitImpoExpo = "20123456786" }));

            var c = api.PostOk("api/KitMaria/getCancelacionSaldos", new { Aduana = "777", despacho = Sim, NroItem = 2, NroSubitem = 1 })["CancelacionDatos"];
            // For item 2, subitem 1 of Sim, the disponibles must come back as "50" and "20".
            Assert.Equal(new[] { "8473.30.99.000K", "50", "20" }, new[] { (string)c["NCM"], (string)c["DisponibleItem"], (string)c["DisponibleSubItem"] });
            // Item 9 has nothing to cancel and answers 200 with a message string.
            Assert.Equal("Item/subitem sin saldo para cancelar", (string)api.PostOk("api/KitMaria/getCancelacionSaldos", new { Aduana = "777", despacho = Sim, NroItem = 9 }));
        }

        [Fact]
        public void UltimosAvisosRealizados_TablaHtmlConLaClaveDelDia()
        {
            string m = Registro004.Marca();
            // Calle holds HTML tags so the test can check that the HTML table escapes them.
            Db.Insertar("AvisosdeCarga", new { Creadoel = DateTime.Now, CuitDespachante = "20000000001", Despacho = "22777TEST000009Z", FechaAviso = DateTime.Today.AddDays(3), HoraAviso = "11:15", Calle = "<b>Roca</b>", Observacion = m, Estado = "Envio ok", CodigoRta = "AVC" + m });
            try
            {
                // The clave is the first two letters of the English day-of-week name, e.g. "Mo" on
                // a Monday.
                string ruta = "api/KitMaria/getUltimosAvisosRealizados?clave=" + DateTime.Today.DayOfWeek.ToString().Substring(0, 2);
                // A fresh client with no Authorization header must get 401 even with the right
                // clave.
                Assert.Equal(HttpStatusCode.Unauthorized, new System.Net.Http.HttpClient().GetAsync(Api.Url + ruta).Result.StatusCode);
                var r = api.Get(ruta);
                Assert.Equal("text/html", r.Content.Headers.ContentType.MediaType);
                Assert.Contains("<td>22777TEST000009Z</td>", Registro004.Texto(r));
                // The tags must come back HTML-escaped, fields left unset must give empty cells,
                // and the cells must appear in this order.
                Assert.Contains("<td>&lt;b&gt;Roca&lt;/b&gt;</td><td></td><td></td><td>" + m + "</td><td></td><td>AVC" + m + "</td><td>Envio ok</td>", Registro004.Texto(r));
                // A wrong clave with a valid token must give 400.
                Assert.Equal(HttpStatusCode.BadRequest, api.Get("api/KitMaria/getUltimosAvisosRealizados?clave=Xx").StatusCode);
            }
            finally { Db.Escalar("DELETE FROM AvisosdeCarga WHERE Observacion = @p0", m); }
        }

        [Fact]
        public void AutoLoginV2_RegistroDelegadoYOperadoresDelKit()
        {
            // Posts to the named KitMaria route and requires 200.
            Func<string, object, JToken> ok = (accion, cuerpo) => api.PostOk("api/KitMaria/" + accion, cuerpo);
            var conClave = new { CuitDespa = "30712345671", CuitLogin = "20123456786", UserId = "2.130", Pass = "Raul2024" };
            // The login-URL routes must each return a token URL in ParsedResponse.ResponseObject.
            Assert.StartsWith("/Login/KitMariaToken?token=", (string)ok("AutoLoginKitMariaRegistro", conClave)["ParsedResponse"]["ResponseObject"]);
            Assert.StartsWith("/Login/KitMariaToken?token=", (string)ok("AutoLoginKitDelegado", conClave)["ParsedResponse"]["ResponseObject"]);
            Assert.Equal("DESPACHOS DEL SUR SRL", (string)ok("AutoLoginGetOperadoresComboKit", conClave)["ParsedResponse"]["ResponseObject"]["30712345671"]);
            // The operators combo must hold exactly two entries, one keyed by the despachante
            // CUIT.
            Assert.Equal(2, ok("AutoLoginGetOperadoresComboKit", conClave)["ParsedResponse"]["ResponseObject"].Count());
            // These two routes take only the CUIT and UserId, with no password, and still return
            // token URLs.
            Assert.StartsWith("/Login/KitMariaToken?token=", (string)ok("KitMariaRegistro", new { cuitDespa = "30712345671", UserId = "2.130" })["ParsedResponse"]["ResponseObject"]);
            Assert.StartsWith("/Login/KitMariaToken?token=", (string)ok("KitDelegado", new { cuitDespa = "30712345671" })["ParsedResponse"]["ResponseObject"]);

            var mala = new { CuitDespa = "30712345671", CuitLogin = "20123456786", UserId = "2.130", Pass = "otra" };
            // A wrong password gives 400 on the registration route but 500 on the delegated one.
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/AutoLoginKitMariaRegistro", mala).StatusCode);
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/KitMaria/AutoLoginKitDelegado", mala).StatusCode);
            // A despachante CUIT the user cannot act for must give 500.
            Assert.Equal(HttpStatusCode.InternalServerError, api.Post("api/KitMaria/KitDelegado", new { cuitDespa = "27234567891" }).StatusCode);
            // Without cuitDespa, the registration route must give 400.
            Assert.Equal(HttpStatusCode.BadRequest, api.Post("api/KitMaria/KitMariaRegistro", new { UserId = "2.130" }).StatusCode);
        }
    }
}
