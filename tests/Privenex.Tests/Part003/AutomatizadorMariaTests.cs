/*
 * Exercises the customs declaration automation logic. It covers uploading a declaration text file,
 * which stores a row and a copy on disk, and listing and loading declarations with their items and
 * pending question windows. It also covers restarting validation and checking required fields. The
 * classes that insert declaration rows extend BaseDatos003, so each test writes through it and its
 * Dispose deletes those rows afterwards. ArchivoDespachoTests deletes its own stored row and file
 * in a finally block, and ReglasTests builds all its inputs in memory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Privenex.AutomatizadorMaria.Datos.DA;
using Privenex.AutomatizadorMaria.Logica;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.View;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;
using Privenex.Utilidades.General.Entidades.Login;
using Xunit;

namespace Privenex.Tests.Part003
{
    public class ArchivoDespachoTests
    {
        /// <summary>
        /// The tests expect this trailing-space CUIT to match CDDTAGR=20000000001 in the uploaded
        /// text, so surrounding spaces are not significant; UserId carries the random Cuit so
        /// Single() finds only this run's row.
        /// </summary>
        static readonly UtilidadesUsuario Usuario = new UtilidadesUsuario
        {
            UserId = "t003-" + BaseDatos003.Cuit,
            Despachantes = { new UsuarioDespachante { CUIT = "20000000001 ", Nombre = "Uno" } }
        };

        static string Base64(string Texto) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(Texto)); }

        [Fact]
        public void ProcesarArchivoDespacho_GuardaElRegistroConSuSHA1YElArchivoEnRutaArchivos()
        {
            string Texto = "IEXT=REF-001\r\nISTA=IC04\r\nCDDTBUR=073\r\nCDDTAGR=20000000001\r\nNDDTIMMIOE=30500000003\r\n";
            // The folder is joined directly to ArchivoID and ".txt", so the configured value needs
            // its trailing separator; CreateDirectory makes sure it exists before the copy is
            // written.
            string Ruta = ConfigurationManager.AppSettings["RutaArchivos"];
            Directory.CreateDirectory(Ruta);
            // The text is passed in base64, the form in which ProcesarArchivoDespacho receives an
            // upload.
            var Resultado = ArchivoDespachoUtils.ProcesarArchivoDespacho(Base64(Texto), Usuario, "despacho.txt");
            try
            {
                Assert.Empty(Resultado.Errores);
                var Archivo = ArchivoDespachoDA.Seleccionar(Usuario.UserId).Single();
                byte[] Bytes = Encoding.UTF8.GetBytes(Texto);
                // The stored Hash is the lowercase hex SHA-1 of the decoded UTF-8 bytes, with
                // BitConverter's dashes removed.
                string Sha1 = BitConverter.ToString(SHA1.Create().ComputeHash(Bytes)).Replace("-", "").ToLower();
                Assert.Equal(new[] { "despacho.txt", "REF-001", "IC04", "073", "20000000001", "30500000003", Sha1 },
                    new[] { Archivo.Nombre, Archivo.IEXT, Archivo.Subregimen, Archivo.Aduana, Archivo.CuitDespachante, Archivo.CuitImpoExpo, Archivo.Hash });
                // The copy on disk must be byte-for-byte the uploaded content, CRLF line endings
                // included.
                Assert.Equal(Bytes, File.ReadAllBytes(Ruta + Resultado.ArchivoID + ".txt"));
            }
            finally
            {
                // Runs even when an assertion fails.
                ArchivoDespachoDA.Eliminar(Resultado.ArchivoID);
                File.Delete(Ruta + Resultado.ArchivoID + ".txt");
            }
        }

        /// <summary>
        /// Each case yields exactly one error code: text without IEXT gives 1, a CDDTAGR not among
        /// the user's despachantes gives 2, a .pdf name gives 6 and content that isn't base64 gives
        /// 5.
        /// </summary>
        [Theory]
        [InlineData("ISTA=IC04\nCDDTAGR=20000000001", "a.txt", 1)]
        [InlineData("IEXT=X\nCDDTAGR=20999999999", "a.txt", 2)]
        [InlineData("IEXT=X\nCDDTAGR=20000000001", "a.pdf", 6)]
        [InlineData(null, "a.txt", 5)]
        public void ProcesarArchivoDespacho_InformaElErrorYNoGuarda(string Texto, string Nombre, int Codigo)
        {
            // A null Texto stands for input that fails base64 decoding, since '!' lies outside the
            // base64 alphabet.
            var Resultado = ArchivoDespachoUtils.ProcesarArchivoDespacho(Texto == null ? "no es base64!" : Base64(Texto), Usuario, Nombre);
            Assert.Equal(new[] { Codigo }, Resultado.Errores.Select(E => E.Codigo));
            // ArchivoID stays 0 when nothing is saved.
            Assert.Equal(0, Resultado.ArchivoID);
        }

        [Fact]
        public void LlenarConTxt_ClavesSinDistinguirMayusculas_LaUltimaGana_YCortaAlLeerCincoCampos()
        {
            // Trace: keys match regardless of case and values are trimmed, and reading stops after
            // five recognized lines: iext, ista, IEXT, CDDTBUR, cddtagr. The repeated IEXT both
            // counts toward the five and replaces X1 with X2. OTRO is skipped without counting.
            // NDDTIMMIOE is never reached, so CuitImpoExpo stays null.
            var Archivo = ArchivoDespachoUtils.LlenarConTxt(Base64("iext=X1\nista= IC04 \nIEXT=X2\nCDDTBUR=073\nOTRO=1\ncddtagr= 20000000001\nNDDTIMMIOE=30500000003"), new ArchivoDespacho());
            Assert.Equal(new[] { "X2", "IC04", "073", "20000000001", null },
                new[] { Archivo.IEXT, Archivo.Subregimen, Archivo.Aduana, Archivo.CuitDespachante, Archivo.CuitImpoExpo });
        }
    }

    /// <summary>
    /// xUnit builds a fresh instance per test and disposes it afterwards, so rows filtered by the
    /// per-run Cuit come only from the current test.
    /// </summary>
    public class DespachoLogicaTests : BaseDatos003
    {
        /// <summary>
        /// Events from Terminal to EstaInstalacion are questions awaiting an answer here; the
        /// reverse direction is a reply this installation already sent.
        /// </summary>
        const int Terminal = 7, EstaInstalacion = 1;

        [Fact]
        public void ObtenerDespachos_EtiquetaCadaEstado_ConAvanceYMinutosRestantes()
        {
            int SinValidar = Despacho(new { CDDTAGR = Cuit, CDDTBUR = "073" });
            int Validando = Despacho(new { CDDTAGR = Cuit, EstadoValidacionID = 2 });
            // The unfinished HistorialAcciones row supplies the progress percentage and text shown
            // while validating.
            Insertar("HistorialAcciones", new { AccionID = 1, AutomatizadorMaria_DDTID = Validando, FechaInicio = DateTime.Now, Progreso = "40", DescripcionProgreso = "Item 2 de 5" });
            int Pregunta = Despacho(new { CDDTAGR = Cuit, EstadoValidacionID = 4 });
            int Proceso = Insertar("ProcesoDespacho", new { AutomatizadorMaria_DDTID = Pregunta, Terminal });
            // Dated five minutes back; the remaining answer time is counted from this latest
            // event.
            Insertar("Events", new { ProcesoID = Proceso, Source = Terminal, Destination = EstaInstalacion, Mensaje = "{}", Fecha = DateTime.Now.AddMinutes(-5) });
            int ErrorValidacion = Despacho(new { CDDTAGR = Cuit, EstadoValidacionID = 5 });
            int Oficializado = Despacho(new { CDDTAGR = Cuit, EstadoValidacionID = 3, EstadoOficializacionID = 6 });
            var Usuario = new UtilidadesUsuario { Despachantes = { new UsuarioDespachante { CUIT = Cuit, Nombre = "Despachante Prueba" } } };

            var Lista = DespachoLogica.ObtenerDespachos(new List<string> { Cuit }, Usuario).ToDictionary(D => D.ID);

            // All five rows use Cuit. The question reads 14 rather than 15 because slightly more
            // than five minutes have elapsed by the call and the remaining minutes are truncated,
            // as AdvancedTests also shows.
            Assert.Equal(5, Lista.Count);
            // With no EstadoValidacionID the declaration reads as state 1, Sin Validar; Aduana 073
            // appears by name and the despachante by the name in the user's list.
            Assert.Equal("Despachante Prueba|EZEIZA|1|Sin Validar", string.Join("|", Lista[SinValidar].Despachante, Lista[SinValidar].Aduana, Lista[SinValidar].Estado.ID, Lista[SinValidar].Estado.Texto));
            Assert.Equal("2|40|Item 2 de 5", string.Join("|", Lista[Validando].Estado.ID, Lista[Validando].Estado.BarraProgreso_Porcentaje, Lista[Validando].Estado.BarraProgreso_Texto));
            // TiempoRespuestaMinutos = 20 y el último evento fue hace 5 minutos.
            Assert.Equal("Esperando Respuesta<br/>14 minutos restantes", Lista[Pregunta].Estado.Texto);
            Assert.Equal("5|Error Validacion", Lista[ErrorValidacion].Estado.ID + "|" + Lista[ErrorValidacion].Estado.Texto);
            // Validation state 3 together with oficialización state 6 is reported as state 10.
            Assert.Equal("10|Oficializado", Lista[Oficializado].Estado.ID + "|" + Lista[Oficializado].Estado.Texto);
        }

        [Fact]
        public void ObtenerDespacho_ItemsConVentajasEInformacion_ValidezYNotificaciones()
        {
            // ISTA = SIMI makes each item need the SIMI additional information codes, which only
            // item 1 receives below.
            int ID = Despacho(new { CDDTAGR = Cuit, ISTA = "SIMI" });
            Insertar("AutomatizadorMaria_IEXTS", new { AutomatizadorMaria_DDTID = ID, REF = "REF-9" });
            int Item1 = Insertar("AutomatizadorMaria_ART", new { AutomatizadorMaria_DDTID = ID, NART = "1", NARTEXT = "0001" });
            Insertar("AutomatizadorMaria_ART", new { AutomatizadorMaria_DDTID = ID, NART = "2", NARTEXT = "0002" });
            foreach (string C in new[] { "SIMI-DESC-MERC01", "SIMI-FECHA-ARRIB", "SIMI-FECHA-EMBAR" })
                Insertar("AutomatizadorMaria_CPL", new { AutomatizadorMaria_DDTID = ID, NART = "1", CCPL = C });
            // NART "01" still attaches to item 1, so item numbers are matched as numbers rather
            // than as text.
            Insertar("AutomatizadorMaria_SRG", new { AutomatizadorMaria_DDTID = ID, NART = "01", CSRG = "V1" });
            Insertar("AutomatizadorMaria_SRG", new { AutomatizadorMaria_DDTID = ID, NART = "2", CSRG = "V2" });
            Insertar("AutomatizadorMaria_DVD", new { AutomatizadorMaria_DDTID = ID, CDVDDOC = "FACTURACOMERCIAL" });
            Insertar("AutomatizadorMaria_DVD", new { AutomatizadorMaria_DDTID = ID, CDVDDOC = "GUIA/CONOCIMIENT" });
            // Fila rather than Insertar, because the notification is keyed by despachante CUIT and
            // Dispose removes such rows only by the ID Fila records.
            Fila("NotificacionMaria", new { CuitDespachante = Cuit, Fecha = DateTime.Now, Asunto = "Aviso" });

            var Vista = DespachoLogica.ObtenerDespacho(ID);

            Assert.Equal("REF-9", Vista.DDT.Referencia);
            var Fila1 = Vista.ItemsDatosAsociados.Single(I => I.AutomatizadorMaria_ARTID == Item1);
            // Item 1 shows its advantage V1 and its three CPL rows as additional information.
            Assert.Equal("1|V1|3", string.Join("|", Fila1.NroItem, string.Join(",", Fila1.Ventajas), Fila1.InformacionAdicional.Count));
            Assert.Equal(new[] { "V2" }, Vista.ART[1].Ventajas);
            // Item 2 lacks the three SIMI codes, giving three errors; that is why items are
            // invalid while the cover page is valid.
            Assert.Equal(3, Vista.ART[1].Errores.Count);
            // Two DVD documents, of which only FACTURACOMERCIAL counts as an invoice.
            Assert.Equal("2|2|1", string.Join("|", Vista.CantidadItems, Vista.DVD.Count, Vista.Facturas.Count));
            Assert.True(Vista.CaratulaValida);
            Assert.False(Vista.ItemsValidos);
            Assert.False(DespachoDA.Seleccionar(DespachoID: ID).Single().DatosValidos);
            Assert.Equal("Aviso", Vista.UltimasNotificaciones.Single().Asunto);
        }

        [Fact]
        public void ObtenerDespacho_PreguntaPendiente_DevuelveLaVentanaYLaGuardaConSuHash()
        {
            // State 4 marks a pending question; the window comes from the latest event the
            // terminal sent here.
            int ID = Despacho(new { EstadoValidacionID = 4 });
            Insertar("AutomatizadorMaria_DVD", new { AutomatizadorMaria_DDTID = ID, CDVDDOC = "GUIA/CONOCIMIENT" });
            // This row for item 2 becomes the single document to present, while the
            // GUIA/CONOCIMIENT DVD row is the one loaded document.
            Insertar("Despacho_Documentos", new { AutomatizadorMaria_DDTID = ID, NARTTEXT = "2", DOCUMENTO = "DJCP", DESCRIPT = "Certificado", TAG = "T1" });
            int Proceso = Insertar("ProcesoDespacho", new { AutomatizadorMaria_DDTID = ID, Terminal });
            // Tipo selects the window class returned, and Ventana carries its fields.
            string Mensaje = "{\"Tipo\":\"VentanaMaria_Documentos\",\"Ventana\":{\"Titulo\":\"Documentacion\",\"BotonesVentanaMaria\":[{\"Nombre\":\"Aceptar\"}]}}";
            int Evento = Insertar("Events", new { ProcesoID = Proceso, Source = Terminal, Destination = EstaInstalacion, Mensaje, Fecha = DateTime.Now });

            var Ventana = Assert.IsType<VentanaMaria_Documentos>(DespachoLogica.ObtenerDespacho(ID).VentanaMaria);

            Assert.Equal("Documentacion|2|DJCP|1", string.Join("|", Ventana.Titulo, Ventana.DocumentosPresentar.Single().NroItem,
                Ventana.DocumentosPresentar.Single().CodigoDocumento, Ventana.DocumentosCargados.Count));
            // The served window is stored in VentanaMaria under the ID it carries, with the hash
            // ObtenerHash computes from it.
            Assert.Equal(VentanaMariaLogica.ObtenerHash(Ventana), Escalar("SELECT Hash FROM VentanaMaria WHERE ID = @p0 AND AutomatizadorMaria_DDTID = @p1", Ventana.VentanaMariaID, ID));
            // Serving the window marks the event as served.
            Assert.True(Convert.ToBoolean(Escalar("SELECT Servido FROM Events WHERE ID = @p0", Evento)));
        }

        [Fact]
        public void Validar_ReiniciaElDespachoYRegistraLaAccion_YNoHaceNadaMientrasTrabaja()
        {
            // Fila so Dispose removes the profile, which isn't keyed by declaration.
            int Perfil = Fila("PerfilVentanasMaria", new { UserId = "t003", Nombre = "Perfil prueba" });
            int ID = Despacho(new { EstadoValidacionID = 5, ErrorValidacion = "1-Falta peso", ErrorValidacionAceptado = true, EstadoOficializacionID = 5,
                ErrorOficializacion = "x", ValidacionCorrectaAceptada = true });
            Insertar("ProcesoDespacho", new { AutomatizadorMaria_DDTID = ID, Terminal });
            var Usuario = new UtilidadesUsuario { UserId = "t003" };

            // From state 5, validation resets the declaration to state 1 and clears both errors
            // and all acceptance flags. It also records TipoValidacionID 2 and the profile and
            // closes the open ProcesoDespacho.
            DespachoLogica.Validar(ID, Usuario, TipoValidacionID: 2, PerfilID: Perfil);
            // This second call, with default arguments, must change nothing while the declaration
            // is working; the single HistorialAcciones row and the kept TipoValidacionID 2 and
            // profile show it.
            DespachoLogica.Validar(ID, Usuario);

            var DDT = DespachoDA.Seleccionar(DespachoID: ID).Single();
            Assert.Equal("1||||False|False|False|2|" + Perfil, string.Join("|", DDT.EstadoValidacionID, DDT.ErrorValidacion, DDT.EstadoOficializacionID,
                DDT.ErrorOficializacion, DDT.ErrorValidacionAceptado, DDT.ErrorOficializacionAceptado, DDT.ValidacionCorrectaAceptada, DDT.TipoValidacionID, DDT.PerfilVentanasMariaID));
            Assert.Equal(1, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM HistorialAcciones WHERE AutomatizadorMaria_DDTID = @p0 AND AccionID = 1 AND UserId = 't003' AND TipoValidacionID = 2", ID)));
            Assert.Equal(0, Convert.ToInt32(Escalar("SELECT COUNT(*) FROM ProcesoDespacho WHERE AutomatizadorMaria_DDTID = @p0 AND FechaFin IS NULL", ID)));
        }

        [Fact]
        public void ChequearDatosValidos_FaltaUnCampoObligatorioDelSubregimen_CaratulaYMontosInvalidosYSeGuarda()
        {
            // INSERT IGNORE makes MDDTFOB required for subregimen T003 even if an earlier run left
            // the row; ExecuteScalar simply returns null for a statement without results.
            Escalar("INSERT IGNORE INTO CampoSubRegimen (Subregimen, Campo) VALUES ('T003', 'MDDTFOB')");
            try
            {
                // MDDTFLE is set but MDDTFOB is not; DatosValidos starts true so the check must
                // write false.
                int ID = Despacho(new { ISTA = "T003", MDDTFLE = 10.0, DatosValidos = true });
                var Vista = new DespachoMariaView { DDT = DespachoDA.Seleccionar(DespachoID: ID).Single(), ART = new List<AutomatizadorMaria_ART>(), CPL = new List<AutomatizadorMaria_CPL>() };

                DespachoDatosValidosUtils.ChequearDatosValidos(Vista);

                // Empty ART and CPL lists leave items valid, while the missing field fails both
                // the cover page and the amounts.
                Assert.Equal("False|False|True", string.Join("|", Vista.CaratulaValida, Vista.MontosValidos, Vista.ItemsValidos));
                Assert.False(DespachoDA.Seleccionar(DespachoID: ID).Single().DatosValidos);
            }
            finally
            {
                Escalar("DELETE FROM CampoSubRegimen WHERE Subregimen = 'T003'");
            }
        }
    }

    public class ReglasTests
    {
        [Fact]
        public void ChequearDatosValidosItems_SimiSinSusCodigosCPL_YErroresDeValidacionPorItem()
        {
            var Items = new List<AutomatizadorMaria_ART> { new AutomatizadorMaria_ART { NART = "1" }, new AutomatizadorMaria_ART { NART = "2" } };
            // The second code is lowercase with a trailing space, yet item 1 counts as complete,
            // so CPL codes are compared trimmed and without regard to case.
            var CPL = new[] { "SIMI-DESC-MERC01", "simi-fecha-arrib ", "SIMI-FECHA-EMBAR" }.Select(C => new AutomatizadorMaria_CPL { NART = "1", CCPL = C }).ToList();

            // Trace of the error list: entries are split at '|' and the part before '-' is the
            // item number. So 02 reaches item 2 with text "-Falta origen", while x is not a number
            // and 3 names no item. The subregimen " sira" still requires the SIMI codes, which
            // item 2 lacks.
            DespachoDatosValidosUtils.ChequearDatosValidosItems(Items, CPL, " sira", "02-Falta origen|x-No es item|3-Otro item", null);

            Assert.Empty(Items[0].Errores);
            Assert.True(Items[0].DatosSonValidos());
            Assert.Equal(new[] { "Falta la informacion adicional SIMI-DESC-MERC01", "Falta la informacion adicional SIMI-FECHA-ARRIB",
                "Falta la informacion adicional SIMI-FECHA-EMBAR", "-Falta origen" }, Items[1].Errores);
            Assert.False(Items[1].DatosSonValidos());
            Assert.True(Items[1].WebUtilsListaDatosFila.Error);
        }

        /// <summary>
        /// Origin is trimmed; 225 and 221 pad to four digits, 12345 stays whole rather than being
        /// cut, and 200 pads to twelve.
        /// </summary>
        [Theory]
        [InlineData("225 ", 7, "0007")]
        [InlineData("221", 12345, "12345")]
        [InlineData("200", 7, "000000000007")]
        public void ObtenerItemFormatoCCM_CuatroDigitosPara225y221_DoceParaElResto(string Origen, int NroItem, string Esperado)
        {
            Assert.Equal(Esperado, ItemLogica.ObtenerItemFormatoCCM(Origen, NroItem));
        }

        [Fact]
        public void ObtenerHash_MD5DeTituloBotonesYContenido_SinMayusculasNiEspacios_YSegunElOrdenDeBotones()
        {
            var Ventana = new VentanaMaria_InputBox
            {
                Titulo = " Pregunta ", Texto = "cuit?",
                BotonesVentanaMaria = { new BotonVentanaMariaEvents { Nombre = "Si" }, new BotonVentanaMariaEvents { Nombre = "No " } }
            };
            // Title, button names in order and text, trimmed and uppercased, join as
            // PREGUNTASINOCUIT?, whose MD5 in lowercase hex is the expected hash.
            string Md5 = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("PREGUNTASINOCUIT?"))).Replace("-", "").ToLower();
            Assert.Equal(Md5, VentanaMariaLogica.ObtenerHash(Ventana));
            Ventana.BotonesVentanaMaria.Reverse();
            // Reversed buttons give PREGUNTANOSICUIT?, so button order changes the hash.
            Assert.NotEqual(Md5, VentanaMariaLogica.ObtenerHash(Ventana));
        }
    }
}
