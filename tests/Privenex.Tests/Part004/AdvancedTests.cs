/*
 * Drives AdvancedController over HTTP as despachante, whose despachantes are Uno and Dos; Ajeno's
 * rows check that foreign declarations, files and conversions are refused with 403 or left out of
 * lists. Each test inserts rows through BaseDatos003 and calls an endpoint with Enviar or
 * Api.Post. It reads JSON through Ok and compares pipe-joined fields built by Campos. Rows
 * inserted outside a declaration, and files in the server's folders, are removed in finally
 * blocks; the test process reads those folders directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using Privenex.Tests.Part003;
using Xunit;

namespace Privenex.Tests.Part004
{
    /// <summary>AdvancedController sobre HTTP, como el usuario despachante (despachantes 20000000001 "Uno" y 20123456786 "Dos").</summary>
    public class AdvancedTests : BaseDatos003
    {
        // Carpetas del Web.config del programa (RutaArchivos, RutaPDFOficializados); TiempoRespuestaMinutos = 15, Source = 1.
        const string RutaArchivos = "/srv/privenex/archivos/", RutaPDF = "/srv/privenex/pdf/";
        /// <summary>
        /// Ajeno is operador's despachante, not one of despachante's.
        /// </summary>
        const string Uno = "20000000001", Dos = "20123456786", Ajeno = "27111111117";
        const int Terminal = 7, EstaInstalacion = 1;
        /// <summary>
        /// One HttpClient serves every instance, while Api logs in again for each test instance.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        readonly Api Api = new Api();
        /// <summary>
        /// despachante's user ID, used to own inserted rows and to compare UserId columns.
        /// </summary>
        readonly string UserId = (string)Escalar("SELECT UserId FROM Usuarios WHERE UserName = 'despachante'");

        HttpResponseMessage Enviar(HttpMethod Metodo, string Ruta, HttpContent Cuerpo = null)
        {
            var Pedido = new HttpRequestMessage(Metodo, Api.Url + "api/Advanced/" + Ruta) { Content = Cuerpo };
            // TryAddWithoutValidation sends the colon-joined value as is, without header parsing.
            Pedido.Headers.TryAddWithoutValidation("Authorization", "Bearer " + Api.AccessToken + ":" + Api.Usuario);
            return Http.SendAsync(Pedido).Result;
        }

        static JToken Ok(HttpResponseMessage Respuesta)
        {
            string Texto = Respuesta.Content.ReadAsStringAsync().Result;
            // The failure message carries status code and body, so a server error shows its text.
            Assert.True(Respuesta.StatusCode == HttpStatusCode.OK, (int)Respuesta.StatusCode + " " + Texto);
            // Parses arrays, objects and bare JSON strings alike; callers cast string results.
            return JToken.Parse(Texto);
        }

        JToken Get(string Ruta) { return Ok(Enviar(HttpMethod.Get, Ruta)); }

        /// <summary>
        /// Missing or null tokens come out empty: a file row without progress reads "1…|R1|||Falta
        /// peso".
        /// </summary>
        static string Campos(JToken J, params string[] Nombres) { return string.Join("|", Nombres.Select(N => (string)J.SelectToken(N))); }

        int Evento(int DespachoID, int Source, int Destination, string Mensaje, DateTime Fecha)
        {
            // Each event gets its own ProcesoDespacho for the declaration, so Dispose removes both
            // through the declaration ID.
            int Proceso = Insertar("ProcesoDespacho", new { AutomatizadorMaria_DDTID = DespachoID, Terminal });
            return Insertar("Events", new { ProcesoID = Proceso, Source, Destination, Mensaje, Fecha });
        }

        [Fact]
        public void Index_ElServicioEstaArriba()
        {
            // Index answers without an Authorization header.
            Assert.Equal(HttpStatusCode.OK, Http.GetAsync(Api.Url + "api/Advanced/Index").Result.StatusCode);
        }

        [Fact]
        public void SubirArchivos_DosArchivosEnUnPost_GuardaElBuenoYRechazaElDeUnDespachanteAjenoConCodigo2()
        {
            // Dos is one of the user's despachantes, so this file is accepted; the second names
            // Ajeno and gets code 2.
            string Texto = "IEXT=REF-004\r\nISTA=IC04\r\nCDDTBUR=073\r\nCDDTAGR=" + Dos + "\r\nNDDTIMMIOE=30500000003\r\n";
            var Formulario = new MultipartFormDataContent
            {
                { new ByteArrayContent(Encoding.UTF8.GetBytes(Texto)), "a", "bueno.txt" },
                { new ByteArrayContent(Encoding.UTF8.GetBytes("IEXT=X\r\nCDDTAGR=" + Ajeno + "\r\n")), "b", "ajeno.txt" }
            };
            // Both files go in one multipart POST, and the response lists them in upload order.
            var Resultado = Ok(Enviar(HttpMethod.Post, "SubirArchivos", Formulario));
            int ID = (int)Resultado[0]["ArchivoID"];
            try
            {
                Assert.NotEqual(0, ID);
                Assert.Equal(new[] { "bueno.txt|", "ajeno.txt|2" }, Resultado.Select(R => R["NombreArchivo"] + "|" + string.Join(",", R["Errores"].Select(E => E["Codigo"]))));
                Assert.Equal(0, (int)Resultado[1]["ArchivoID"]);
                // The row records the uploader and the fields read from the text.
                Assert.Equal(UserId + "|REF-004|IC04|073|" + Dos, Escalar("SELECT CONCAT_WS('|', UserId, IEXT, Subregimen, Aduana, CuitDespachante) FROM ArchivoDespacho WHERE ID = @p0", ID));
                Assert.Equal(Encoding.UTF8.GetBytes(Texto), File.ReadAllBytes(RutaArchivos + ID + ".txt"));

                // Sin poder escribir la copia en la carpeta, el archivo no queda registrado y el error es el 5.
                string SinCopia = "REF-" + Guid.NewGuid().ToString("N");
                // Mode 555 removes write permission from the folder so the copy fails; the fresh
                // IEXT lets the count below find only this attempt.
                System.Diagnostics.Process.Start("chmod", "555 " + RutaArchivos).WaitForExit();
                var Resultado5 = Ok(Enviar(HttpMethod.Post, "SubirArchivos", new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(Texto.Replace("REF-004", SinCopia))), "a", "bueno.txt" } }));
                // A JToken joined with a string yields its text.
                Assert.Equal("0|5", Resultado5[0]["ArchivoID"] + "|" + Resultado5[0]["Errores"][0]["Codigo"]);
                // 0L because COUNT(*) returns a long and Assert.Equal compares the boxed values,
                // where an int 0 wouldn't be equal.
                Assert.Equal(0L, Escalar("SELECT COUNT(*) FROM ArchivoDespacho WHERE IEXT = @p0", SinCopia));
            }
            finally
            {
                // Restores write permission even when an assertion fails, before the row and copy
                // are deleted.
                System.Diagnostics.Process.Start("chmod", "755 " + RutaArchivos).WaitForExit();
                Escalar("DELETE FROM ArchivoDespacho WHERE ID = @p0", ID);
                File.Delete(RutaArchivos + ID + ".txt");
            }
        }

        [Fact]
        public void ObtenerEstadoArchivos_LosDelUsuarioConSuAvance_ElUltimoPrimero()
        {
            // A unique suffix picks this test's rows out of everything the user can see.
            string Marca = Guid.NewGuid().ToString("N");
            Fila("ArchivoDespacho", new { Nombre = "1" + Marca, IEXT = "R1", UserId, FechaCreado = DateTime.Now, Error = "Falta peso" });
            Fila("ArchivoDespacho", new { Nombre = "2" + Marca, IEXT = "R2", UserId, FechaCreado = DateTime.Now, Progreso = 50, DescripcionProgreso = "Item 1 de 2" });
            // Another user's row must not appear.
            Fila("ArchivoDespacho", new { Nombre = "3" + Marca, IEXT = "R3", UserId = "u-0002", FechaCreado = DateTime.Now });

            var Lista = Get("ObtenerEstadoArchivos").Where(A => ((string)A["Nombre"]).EndsWith(Marca)).ToList();

            // Newest first; missing Progreso and DescripcionProgreso read as empty.
            Assert.Equal(new[] { "2" + Marca + "|R2|50|Item 1 de 2|", "1" + Marca + "|R1|||Falta peso" },
                Lista.Select(A => Campos(A, "Nombre", "IEXT", "Progreso", "DescripcionProgreso", "Error")));
        }

        [Fact]
        public void EliminarArchivos_BorraArchivoProcesosYCopia_ConEventoCancelarSoloParaLosProcesosActivos()
        {
            // Insertar, not Fila, because the endpoint deletes this row itself; the finally block
            // covers a failed run.
            int Archivo = Insertar("ArchivoDespacho", new { Nombre = "x.txt", UserId, FechaCreado = DateTime.Now });
            int DeOtro = Fila("ArchivoDespacho", new { Nombre = "y.txt", UserId = "u-0002", FechaCreado = DateTime.Now });
            File.WriteAllText(RutaArchivos + Archivo + ".txt", "IEXT=X");
            // Only events after this ID are checked and deleted.
            long UltimoEvento = Convert.ToInt64(Escalar("SELECT IFNULL(MAX(ID), 0) FROM Events"));
            // Processes in states 2, 1 and 3, on terminals 7, 8 and 9.
            int[] Procesos = new[] { 2, 1, 3 }.Select((Estado, i) => Insertar("ProcesoArchivoDespacho",
                new { ArchivoDespachoID = Archivo, Terminal = 7 + i, EstadoProcesoArchivoDespachoID = Estado })).ToArray();
            try
            {
                // A list containing another user's file is refused as a whole, and both rows stay.
                Assert.Equal(HttpStatusCode.Forbidden, Api.Post("api/Advanced/EliminarArchivos", new[] { Archivo, DeOtro }).StatusCode);
                Assert.Equal(2L, Escalar("SELECT COUNT(*) FROM ArchivoDespacho WHERE ID IN (@p0, @p1)", Archivo, DeOtro));
                // After deletion, only the processes in states 2 and 1 get a Cancelar event, sent
                // from 1 to terminals 7 and 8.
                Assert.Equal("Archivos eliminados correctamente.", (string)Ok(Api.Post("api/Advanced/EliminarArchivos", new[] { Archivo })));

                // Eventos nuevos de esos procesos (Events.ProcesoID también nombra procesos de despacho, con otros IDs).
                Assert.Equal(Procesos[0] + "|1|7|Cancelar," + Procesos[1] + "|1|8|Cancelar", Escalar("SELECT GROUP_CONCAT(CONCAT_WS('|', ProcesoID, Source, " +
                    "Destination, JSON_VALUE(Mensaje, '$.Tipo')) ORDER BY ID) FROM Events WHERE ID > @p0 AND ProcesoID IN (@p1, @p2, @p3)", UltimoEvento, Procesos[0], Procesos[1], Procesos[2]));
                // The file row, all its processes and the copy are gone.
                Assert.Equal(0L, Escalar("SELECT (SELECT COUNT(*) FROM ArchivoDespacho WHERE ID = @p0) + (SELECT COUNT(*) FROM ProcesoArchivoDespacho WHERE ArchivoDespachoID = @p0)", Archivo));
                Assert.False(File.Exists(RutaArchivos + Archivo + ".txt"));
                // An empty list gives 500.
                Assert.Equal(HttpStatusCode.InternalServerError, Api.Post("api/Advanced/EliminarArchivos", new int[0]).StatusCode);
            }
            finally
            {
                // Removes new events of these processes and any rows still present, whether or not
                // the deletion ran.
                Escalar("DELETE FROM Events WHERE ID > @p0 AND ProcesoID IN (@p1, @p2, @p3); DELETE FROM ProcesoArchivoDespacho WHERE ArchivoDespachoID = @p4; " +
                    "DELETE FROM ArchivoDespacho WHERE ID = @p4", UltimoEvento, Procesos[0], Procesos[1], Procesos[2], Archivo);
                File.Delete(RutaArchivos + Archivo + ".txt");
            }
        }

        [Fact]
        public void ObtenerDespachos_LosDeSusDespachantes_ElUltimoPrimero_ConNombreAduanaEstadoYAvance()
        {
            // Aduanas 073 and 001 appear by name; DeOtro belongs to Ajeno and must be left out.
            int SinValidar = Despacho(new { IEXT = "A", CDDTAGR = Uno, CDDTBUR = "073" });
            int Validando = Despacho(new { IEXT = "B", CDDTAGR = Dos, CDDTBUR = "001", EstadoValidacionID = 2 });
            Insertar("HistorialAcciones", new { AccionID = 1, AutomatizadorMaria_DDTID = Validando, FechaInicio = DateTime.Now, Progreso = "40", DescripcionProgreso = "Item 2 de 5" });
            int DeOtro = Despacho(new { IEXT = "C", CDDTAGR = Ajeno });

            // Keeps only this test's IDs, since the user may see other declarations.
            var Lista = Get("ObtenerDespachos").Where(D => new[] { SinValidar, Validando, DeOtro }.Contains((int)D["ID"])).ToList();

            // Validando was inserted later and comes first; a declaration not being validated
            // shows progress 0 and empty text.
            Assert.Equal(new[] { Validando + "|B|Despachante Dos|BUENOS AIRES|2|Validando|40|Item 2 de 5", SinValidar + "|A|Despachante Uno|EZEIZA|1|Sin Validar|0|" },
                Lista.Select(D => Campos(D, "ID", "IdentificadorPropio", "Despachante", "Aduana", "Estado.ID", "Estado.Texto", "Estado.BarraProgreso_Porcentaje", "Estado.BarraProgreso_Texto")));
        }

        [Fact]
        public void ObtenerDespachoDetalle_ConsultaDeMariaEnLaOficializacion_VentanaDeManifiestoConLosDatosDelTransporte()
        {
            // Validation state 3 with oficialización state 4; the transport fields end up in the
            // manifest window.
            int ID = Despacho(new { CDDTAGR = Uno, EstadoValidacionID = 3, EstadoOficializacionID = 4, CDDTPFXTIT = "EZE", CDDTCRPZN1 = "GUIA-77" });
            // The lowercase code with a leading space still counts as the transport document, so
            // codes are compared trimmed and without regard to case.
            Insertar("AutomatizadorMaria_DVD", new { AutomatizadorMaria_DDTID = ID, CDVDDOC = " guia/conocimient", CDVDPRSDOC = "S" });
            string Mensaje = "{\"Tipo\":\"VentanaMaria_Manifiesto_Bultos\",\"Ventana\":{\"Titulo\":\"Manifiesto\",\"BotonesVentanaMaria\":[{\"Nombre\":\"Aceptar\"}]}}";
            int Evento = this.Evento(ID, Terminal, EstaInstalacion, Mensaje, DateTime.Now);
            // Del mismo tipo, pero el último evento lo envió esta instalación al terminal: no hay ventana que mostrar.
            int Respondido = Despacho(new { CDDTAGR = Uno, EstadoValidacionID = 4 });
            this.Evento(Respondido, EstaInstalacion, Terminal, Mensaje, DateTime.Now);

            // Reading the detail serves the pending window: it is stored with its type and the
            // event is marked served.
            var Detalle = Get("ObtenerDespachoDetalle?DespachoID=" + ID);

            Assert.Equal("Manifiesto|Aceptar|EZE|GUIA-77|S|" + ID + "|" + ID, Campos(Detalle["VentanaMaria"], "Titulo", "BotonesVentanaMaria[0].Nombre",
                "CodigoPuertoAeropuerto", "ValorDocumentoTransporte", "PresenciaDocumentoTransporte", "DespachoID", "Despacho.ID"));
            Assert.Equal("VentanaMaria_Manifiesto_Bultos", Escalar("SELECT Tipo FROM VentanaMaria WHERE ID = @p0 AND AutomatizadorMaria_DDTID = @p1", (int)Detalle["VentanaMaria"]["VentanaMariaID"], ID));
            Assert.True(Convert.ToBoolean(Escalar("SELECT Servido FROM Events WHERE ID = @p0", Evento)));
            // Respondido's latest event was sent by this installation, so it has no window.
            Assert.Equal(JTokenType.Null, Get("ObtenerDespachoDetalle?DespachoID=" + Respondido)["VentanaMaria"].Type);
            // Both actions give 403 for the foreign declaration and no window is stored for it, so
            // ownership is checked before the event is read.
            int DeOtro = Despacho(new { CDDTAGR = Ajeno, EstadoValidacionID = 4 });
            this.Evento(DeOtro, Terminal, EstaInstalacion, Mensaje, DateTime.Now);
            foreach (string Accion in new[] { "ObtenerDespachoDetalle", "ObtenerEstadoValidacion" })
                Assert.Equal(HttpStatusCode.Forbidden, Enviar(HttpMethod.Get, Accion + "?DespachoID=" + DeOtro).StatusCode);
            Assert.Equal(0L, Escalar("SELECT COUNT(*) FROM VentanaMaria WHERE AutomatizadorMaria_DDTID = @p0", DeOtro));
        }

        [Fact]
        public void ObtenerEstadoValidacion_PreguntaPendiente_LaVentanaYLosMinutosQueQuedanParaResponder()
        {
            int ID = Despacho(new { CDDTAGR = Dos, EstadoValidacionID = 4 });
            // Dated 3 minutes 5 seconds back, so the remaining time falls between 11 and 12
            // minutes.
            Evento(ID, Terminal, EstaInstalacion, "{\"Tipo\":\"VentanaMaria_InputBox\",\"Ventana\":{\"Titulo\":\"Pregunta\",\"Texto\":\"CUIT?\"}}", DateTime.Now.AddMinutes(-3).AddSeconds(-5));

            var Estado = Get("ObtenerEstadoValidacion?DespachoID=" + ID);

            // 15 minutos desde el último evento, de hace 3 y 5 segundos: quedan 11 y fracción, truncados.
            Assert.Equal("Pregunta|CUIT?|" + ID + "|11", Campos(Estado, "VentanaMaria.Titulo", "VentanaMaria.Texto", "VentanaMaria.DespachoID", "MinutosRestantes"));
        }

        [Fact]
        public void ObtenerEstadoValidacion_Validando_AvanceDeLaUltimaAccionSinTerminar()
        {
            // Two items give CantidadItems 2.
            int ID = Despacho(new { CDDTAGR = Dos, EstadoValidacionID = 2 });
            Insertar("AutomatizadorMaria_ART", new { AutomatizadorMaria_DDTID = ID, NART = "1", NARTEXT = "1" });
            Insertar("AutomatizadorMaria_ART", new { AutomatizadorMaria_DDTID = ID, NART = "2", NARTEXT = "2" });
            Insertar("HistorialAcciones", new { AccionID = 1, AutomatizadorMaria_DDTID = ID, FechaInicio = DateTime.Now, ItemActual = 2, Progreso = "60", DescripcionProgreso = "Item 2 de 2" });
            // The finished action is ignored, so the 60 from the unfinished one is reported; with
            // no pending window, VentanaMaria is null and 0 minutes remain.
            Insertar("HistorialAcciones", new { AccionID = 1, AutomatizadorMaria_DDTID = ID, FechaInicio = DateTime.Now, FechaFin = DateTime.Now, Progreso = "100" });

            Assert.Equal("2|60|Item 2 de 2|2||0", Campos(Get("ObtenerEstadoValidacion?DespachoID=" + ID), "ItemActual", "PorcentajeProgreso",
                "DescripcionProgreso", "CantidadItems", "VentanaMaria", "MinutosRestantes"));
        }

        [Fact]
        public void CancelarValidar_Y_CancelarOficializar_CambianSoloSuEstado()
        {
            // Fila so Dispose removes the profile.
            int Perfil = Fila("PerfilVentanasMaria", new { UserId, Nombre = "Perfil 004" });
            int ID = Despacho(new { CDDTAGR = Uno, IEXT = "R", EstadoValidacionID = 2, ErrorValidacion = "x", PerfilVentanasMariaID = Perfil, DatosValidos = true });
            // IFNULL shows a missing oficialización state as '-'.
            string Consulta = "SELECT CONCAT_WS('|', EstadoValidacionID, IFNULL(EstadoOficializacionID, '-'), IEXT, ErrorValidacion, PerfilVentanasMariaID, DatosValidos) FROM AutomatizadorMaria_DDT WHERE ID = @p0";

            // CancelarValidar sets only the validation state, to 6; IEXT, error, profile and
            // DatosValidos stay.
            Assert.Equal("Validación cancelada", (string)Ok(Api.Post("api/Advanced/CancelarValidar?DespachoID=" + ID)));
            Assert.Equal("6|-|R|x|" + Perfil + "|1", Escalar(Consulta, ID));
            // CancelarOficializar then sets the oficialización state to 7 without touching the
            // validation state.
            Assert.Equal("Oficialización cancelada", (string)Ok(Api.Post("api/Advanced/CancelarOficializar?DespachoID=" + ID)));
            Assert.Equal("6|7|R|x|" + Perfil + "|1", Escalar(Consulta, ID));
            // Same fields but owned by Ajeno: both cancel actions give 403 and the row keeps state
            // 2.
            int DeOtro = Despacho(new { CDDTAGR = Ajeno, IEXT = "R", EstadoValidacionID = 2, ErrorValidacion = "x", PerfilVentanasMariaID = Perfil, DatosValidos = true });
            foreach (string Accion in new[] { "CancelarValidar", "CancelarOficializar" })
                Assert.Equal(HttpStatusCode.Forbidden, Api.Post("api/Advanced/" + Accion + "?DespachoID=" + DeOtro).StatusCode);
            Assert.Equal("2|-|R|x|" + Perfil + "|1", Escalar(Consulta, DeOtro));
        }

        [Fact]
        public void EliminarDespachos_VaciaTodasLasTablasDelDespacho_YNoTocaOtro()
        {
            // Eighteen AutomatizadorMaria tables plus Despacho_Documentos, each given one row for
            // ID.
            string[] Tablas = "ART CPL SRG DVD IEXTS CCM BUL TRC SBT LQA LPP LIT IMP DIB DHA DCN CIB TPR".Split(' ').Select(T => "AutomatizadorMaria_" + T)
                .Concat(new[] { "Despacho_Documentos" }).ToArray();
            int ID = Despacho(new { CDDTAGR = Uno }), Otro = Despacho(new { CDDTAGR = Uno }), DeOtro = Despacho(new { CDDTAGR = Ajeno });
            foreach (string Tabla in Tablas)
                Escalar("INSERT INTO " + Tabla + " (AutomatizadorMaria_DDTID) VALUES (@p0)", ID);
            // Otro's item must survive, showing deletion is limited to the given IDs.
            Insertar("AutomatizadorMaria_ART", new { AutomatizadorMaria_DDTID = Otro });
            Insertar("HistorialAcciones", new { AccionID = 1, AutomatizadorMaria_DDTID = ID, FechaInicio = DateTime.Now });
            Insertar("VentanaMaria", new { AutomatizadorMaria_DDTID = ID, Hash = "h", Tipo = "t", Contenido = "{}", Fecha = DateTime.Now });
            int Evento = this.Evento(ID, Terminal, EstaInstalacion, "{}", DateTime.Now);
            int Archivo = Insertar("ArchivoDespacho", new { Nombre = "d.txt", FechaCreado = DateTime.Now, AutomatizadorMaria_DDTID = ID });
            // The uploaded file linked to the declaration, and its process, must go too.
            Insertar("ProcesoArchivoDespacho", new { ArchivoDespachoID = Archivo, Terminal, EstadoProcesoArchivoDespachoID = 3 });

            // A list containing a foreign declaration is refused as a whole.
            Assert.Equal(HttpStatusCode.Forbidden, Api.Post("api/Advanced/EliminarDespachos", new[] { ID, DeOtro }).StatusCode);
            Assert.Equal(2L, Escalar("SELECT COUNT(*) FROM AutomatizadorMaria_DDT WHERE ID IN (@p0, @p1)", ID, DeOtro));
            // Un ID que ya no existe se saltea y no corta el borrado de los demás.
            Assert.Equal("Despacho eliminado correctamente.", (string)Ok(Api.Post("api/Advanced/EliminarDespachos", new[] { DeOtro + 1000000, ID })));

            // Yields the tables still holding rows for ID, so a failure names them instead of only
            // giving a count.
            Assert.Equal(new string[0], Tablas.Concat(new[] { "HistorialAcciones", "VentanaMaria", "ProcesoDespacho", "ArchivoDespacho" })
                .Where(T => Convert.ToInt32(Escalar("SELECT COUNT(*) FROM " + T + " WHERE AutomatizadorMaria_DDTID = @p0", ID)) > 0));
            Assert.Equal(0L, Escalar("SELECT (SELECT COUNT(*) FROM Events WHERE ID = @p0) + (SELECT COUNT(*) FROM ProcesoArchivoDespacho WHERE ArchivoDespachoID = @p1) + " +
                "(SELECT COUNT(*) FROM AutomatizadorMaria_DDT WHERE ID = @p2)", Evento, Archivo, ID));
            Assert.Equal(1L, Escalar("SELECT COUNT(*) FROM AutomatizadorMaria_ART WHERE AutomatizadorMaria_DDTID = @p0", Otro));
        }

        [Fact]
        public void DescargarPDFOficializado_ElPdfDeLaCarpeta_YUnNumeroDesconocidoDaError()
        {
            // A random suffix keeps these names apart from existing files.
            string Nro = "26073IC04" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpper();
            byte[] Pdf = Encoding.ASCII.GetBytes("%PDF-1.4 " + Nro);
            File.WriteAllBytes(RutaPDF + Nro + ".pdf", Pdf);
            File.WriteAllBytes(RutaPDF + Nro + "A.pdf", Pdf);
            // Uno's number has its PDF, Dos's number with X has none, and Ajeno's number with A
            // has a file but is foreign.
            Despacho(new { IDDT = Nro, CDDTAGR = Uno });
            Despacho(new { IDDT = Nro + "X", CDDTAGR = Dos });
            Despacho(new { IDDT = Nro + "A", CDDTAGR = Ajeno });
            try
            {
                var Respuesta = Enviar(HttpMethod.Get, "DescargarPDFOficializado?NroDespacho=" + Nro);
                Assert.Equal(HttpStatusCode.OK, Respuesta.StatusCode);
                Assert.Equal(Pdf, Respuesta.Content.ReadAsByteArrayAsync().Result);
                // The download is named after the number.
                Assert.Equal(Nro + ".pdf", Respuesta.Content.Headers.ContentDisposition.FileName);
                var Error = Enviar(HttpMethod.Get, "DescargarPDFOficializado?NroDespacho=" + Nro + "X");
                Assert.Equal(HttpStatusCode.InternalServerError, Error.StatusCode);
                // A missing file gives 500 with the message as a JSON string.
                Assert.Equal("\"Couldn't find file\"", Error.Content.ReadAsStringAsync().Result);
                // The foreign declaration gets 403 even though its PDF exists.
                Assert.Equal(HttpStatusCode.Forbidden, Enviar(HttpMethod.Get, "DescargarPDFOficializado?NroDespacho=" + Nro + "A").StatusCode);
            }
            finally
            {
                File.Delete(RutaPDF + Nro + ".pdf");
                File.Delete(RutaPDF + Nro + "A.pdf");
            }
        }

        [Fact]
        public void ConversionesLicencia_PedirLaListaLaDeSusDespachantesYLeerUna()
        {
            string Nro = "26073IC04" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Fila so Dispose removes Ajeno's conversion; the one the endpoint creates is deleted
            // in finally.
            int DeOtro = Fila("ConversionLicencia", new { CuitDespachante = Ajeno, NroDespacho = Nro, EstadoConversionLicenciaID = 1, FechaCreado = DateTime.Now });
            // A new conversion starts in state 1 and belongs to the calling user.
            var Pedida = Ok(Api.Post("api/Advanced/ConvertirLicenciaGeneral?NroDespacho=" + Nro + "&Destinacion=IC04&CuitDespachante=" + Uno));
            int ID = (int)Pedida["ID"];
            try
            {
                string Esperado = ID + "|" + Nro + "|IC04|" + Uno + "|1|" + UserId;
                string[] Columnas = { "ID", "NroDespacho", "Subregimen", "CuitDespachante", "EstadoConversionLicenciaID", "UserId" };
                Assert.Equal(Esperado, Campos(Pedida, Columnas));
                // One entry with this number, carrying its state text.
                Assert.Equal(new[] { Esperado + "|Conversión pendiente" }, Get("ObtenerConversionesLicencia").Where(C => (string)C["NroDespacho"] == Nro)
                    .Select(C => Campos(C, Columnas) + "|" + C["EstadoConversionLicencia"]));
                Assert.Equal(Esperado, Campos(Get("ObtenerConversionLicencia?ConversionLicenciaID=" + ID), Columnas));
                // Reading another despachante's conversion returns JSON null rather than 403.
                Assert.Equal(JTokenType.Null, Get("ObtenerConversionLicencia?ConversionLicenciaID=" + DeOtro).Type);
                // Requesting a conversion for Ajeno is refused.
                Assert.Equal(HttpStatusCode.Forbidden, Api.Post("api/Advanced/ConvertirLicenciaGeneral?NroDespacho=" + Nro + "&Destinacion=IC04&CuitDespachante=" + Ajeno).StatusCode);
            }
            finally
            {
                Escalar("DELETE FROM ConversionLicencia WHERE ID = @p0", ID);
            }
        }

        [Fact]
        public void ObtenerPerfiles_LosDelUsuarioPorNombre()
        {
            // Zeta is inserted first, yet the list comes sorted by name.
            int Zeta = Fila("PerfilVentanasMaria", new { UserId, Nombre = "Zeta 004" }), Alfa = Fila("PerfilVentanasMaria", new { UserId, Nombre = "Alfa 004" });
            int DeOtro = Fila("PerfilVentanasMaria", new { UserId = "u-0002", Nombre = "Beta 004" });

            // The other user's profile is left out.
            Assert.Equal(new[] { Alfa + "|Alfa 004", Zeta + "|Zeta 004" }, Get("ObtenerPerfiles").Where(P => new[] { Zeta, Alfa, DeOtro }.Contains((int)P["ID"]))
                .Select(P => Campos(P, "ID", "Nombre")));
        }
    }
}
