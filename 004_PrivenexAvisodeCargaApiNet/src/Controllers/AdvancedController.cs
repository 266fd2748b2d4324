/*
 * Exposes an authenticated Web API for despacho files and despachos. Callers can upload files for
 * processing, track and delete them, list, inspect, cancel and delete despachos, download the
 * oficializado PDF, and queue licence conversions. Most actions first resolve the caller from the
 * request token through GetUsuarioLogueado. They then scope data either by that user's UserId
 * (files, profiles) or by the CUITs of the user's Despachantes (despachos, conversions), and
 * answer 403 through SinPermiso when a record belongs to another despachante. Each action logs any
 * exception and returns it as a 500 body. Data goes through static DA and Logica classes, so the
 * controller keeps no state of its own.
 */
using Privenex.Afip.LoginV2;
using Privenex.AutomatizadorMaria.Datos.DA;
using Privenex.AutomatizadorMaria.Datos.DA.Despacho;
using Privenex.AutomatizadorMaria.Datos.MariaDA;
using Privenex.AutomatizadorMaria.Logica;
using Privenex.AutomatizadorMaria.Modelo.AfipModel;
using Privenex.AutomatizadorMaria.Modelo.Auxiliar;
using Privenex.AutomatizadorMaria.Modelo.Enumerados;
using Privenex.AutomatizadorMaria.Modelo.Listas;
using Privenex.AutomatizadorMaria.Modelo.MariaModel;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.View;
using Privenex.AvisodeCargaApiNet.Models;
using Privenex.Scrap.AfipShared.CoreLib;
using Privenex.Util.Log;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.Login;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// Every action except Index carries CustomAuthenticationFilter, so GetUsuarioLogueado can
    /// expect a token on all of them.
    /// </summary>
    public class AdvancedController : ApiController
    {
        public AdvancedController()
        {
            // Sets a static value inside ConfiguracionUtils on each construction; Web API builds
            // one controller per request, so this runs before any action reads configuration.
            ConfiguracionUtils.ProyectoOrigen = "Privenex.AvisodeCargaApiNet";
        }

        /// <summary>
        /// Devuelve si el status esta arriba
        /// </summary>
        [HttpGet]
        // GET: api/Advanced/Index
        [ResponseType(typeof(HttpStatusCode))]
        public HttpResponseMessage Index()
        {
            // Liveness probe with no authentication and no body: reaching the action at all means
            // the pipeline is up.
            return this.Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Sube los archivos al Automatizador de Maria. Puede recibir multiples archivos y procesarlos en un mismo POST
        /// </summary>
        [HttpPost]
        [CustomAuthenticationFilter]
        // POST: api/Advanced/SubirArchivos
        [ResponseType(typeof(List<ResultadoProcesamientoArchivoDespacho>))]
        public HttpResponseMessage SubirArchivos()
        {
            try
            {
                // The user is resolved once, before the loop, and passed to every file's
                // processing.
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                List<ResultadoProcesamientoArchivoDespacho> ListaRespuestas = new List<ResultadoProcesamientoArchivoDespacho>();
                // Files are read from HttpContext.Current rather than from the Web API request
                // content; a request with no files yields an empty list and status 200.
                for (int i=0; i< HttpContext.Current.Request.Files.Count; i++)
                {
                    HttpPostedFile postedFile = HttpContext.Current.Request.Files[i];
                    // The upload stream is turned into bytes and then into a Base64 string, the
                    // form ProcesarArchivoDespacho takes together with the user and the original
                    // file name.
                    string ArchivoBase64 = postedFile.InputStream.ConvertirDeStreamABytes().ConvertirDeBytesABase64();
                    // Results are collected in posted order; if any file throws, the loop stops
                    // and the catch replaces the whole reply with a 500, so results for earlier
                    // files are not returned.
                    ListaRespuestas.Add(ArchivoDespachoUtils.ProcesarArchivoDespacho(ArchivoBase64,User,postedFile.FileName));
                }

                return this.Request.CreateResponse(HttpStatusCode.OK, ListaRespuestas);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                // The exception object itself is serialized as the body; every action in this
                // controller answers failures the same way.
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        /// <summary>
        /// Elimina los archivos cuyo ID es pasado por parámetro
        /// </summary>
        /// <param name="ArchivosID">IDs de archivos a eliminar</param>
        [CustomAuthenticationFilter]
        [HttpPost]
        // POST: api/Advanced/EliminarArchivos
        public HttpResponseMessage EliminarArchivos([FromBody]List<int> ArchivosID)
        {
            try
            {
                // An empty or missing body raises ArgumentException, which the catch below turns
                // into a 500 rather than a 400.
                if (ArchivosID == null || ArchivosID.Count == 0) { throw new ArgumentException("Debe enviarse al menos un ID archivo"); }
                // IDs of every file record owned by the current user, used as the allow-list for
                // the request.
                List<int> ArchivosPropios = ArchivoDespachoDA.Seleccionar(GetUsuarioLogueado().UserId).Select(A => A.ID).ToList();
                // Except leaves the requested IDs the user does not own; a single foreign ID
                // rejects the whole batch before anything is deleted. Example: request [5, 9],
                // owned [5, 7] gives [9], so the reply is 403.
                if (ArchivosID.Except(ArchivosPropios).Any()) { return this.Request.CreateResponse(HttpStatusCode.Forbidden, "Su usuario no tiene permisos sobre estos archivos."); }

                foreach (int ArchivoID in ArchivosID)
                {
                    // Only queued (EnCola) and running (Procesando) processes are looked up for
                    // each file.
                    List<int> EstadosActivos = new List<int>();
                    EstadosActivos.Add((int)EstadoProcesoArchivoDespacho.EnCola);
                    EstadosActivos.Add((int)EstadoProcesoArchivoDespacho.Procesando);

                    List<ProcesoArchivoDespacho> Procesos = ProcesoArchivoDespachoDA.Seleccionar(EstadosActivos, ArchivoID);

                    foreach (ProcesoArchivoDespacho Proceso in Procesos)
                    {
                        // For a process still queued or running, a cancel event is stored before
                        // its row is removed, carrying the configured Source, the process's
                        // Terminal and its ID.
                        if (EstadosActivos.Any(E => E == Proceso.EstadoProcesoArchivoDespachoID)) //Si el proceso esta ejecutandose, le mando el evento de cancelar al Automatizador 
                        {
                            // int.Parse throws if the Source setting is missing or not numeric;
                            // files handled earlier in the loop stay deleted when that happens.
                            Events Cancelar = EventsUtils.GenerarEventsCancelar(int.Parse(ConfiguracionUtils.ObtenerValor("Source")), Proceso.Terminal, Proceso.ID);
                            EventsDA.Insertar(Cancelar);
                        }
                        // Process rows are deleted before the file record they belong to.
                        ProcesoArchivoDespachoDA.Eliminar(Proceso);
                    }


                    ArchivoDespachoDA.Eliminar(ArchivoID);

                    // The physical file is named by plain concatenation, so RutaArchivos must end
                    // with a path separator: a path ending in a separator and ID 42 give a name
                    // ending in "42.txt".
                    string RutaArchivos = ConfiguracionUtils.ObtenerValor("RutaArchivos");
                    string Test = System.Configuration.ConfigurationManager.AppSettings["Test"];
                    // When the configured local directory is not visible from this machine, its
                    // "C:\" prefix is rewritten to a UNC administrative share on a host chosen by
                    // the Test app setting, which must then be present since Trim is called on it.
                    if (!Directory.Exists(RutaArchivos))
                    {
                        if (Test.Trim() == "1")
                        {
                            RutaArchivos = RutaArchivos.Replace("C:\\", @"\\192.168.2.91\c$\");
                        }
                        else
                        {
                            RutaArchivos = RutaArchivos.Replace("C:\\", @"\\192.168.2.87\c$\");
                        }
                    }
                    // File.Delete raises no error when the file is already gone, but a path whose
                    // directory does not exist still throws.
                    File.Delete(RutaArchivos + ArchivoID.ToString() + ".txt");
                }


                // The success reply is the same whatever the number of files deleted.
                return this.Request.CreateResponse(HttpStatusCode.OK, "Archivos eliminados correctamente.");
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(List<EstadoArchivo>))]
        [HttpGet]
        // GET: api/Advanced/ObtenerEstadoArchivos
        [CustomAuthenticationFilter]
        public HttpResponseMessage ObtenerEstadoArchivos()
        {
            try
            {
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                // Only the user's own file records are listed, and each is reduced to the status
                // fields of EstadoArchivo; record IDs are not part of the reply.
                List<EstadoArchivo> lista = ArchivoDespachoDA.Seleccionar(User.UserId).Select(x =>
                        new EstadoArchivo
                        {
                            Aduana = x.Aduana,
                            IEXT = x.IEXT,
                            DescripcionProgreso = x.DescripcionProgreso,
                            Error = x.Error,
                            Nombre = x.Nombre,
                            Progreso = x.Progreso,
                            Subregimen = x.Subregimen
                        }
                    ).ToList();

                return this.Request.CreateResponse(HttpStatusCode.OK, lista);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(List<DespachoLista>))]
        [HttpGet]
        // GET: api/Advanced/ObtenerDespachos
        [CustomAuthenticationFilter]
        public HttpResponseMessage ObtenerDespachos()
        {
            try
            {
                UtilidadesUsuario User = GetUsuarioLogueado();
                // Despachos are scoped by the CUITs of every despachante linked to the user, not
                // by UserId.
                List<string> CUITsDespachantes = User.Despachantes.Select(D => D.CUIT).ToList();
                // Sorted by ID descending, so the most recently created despachos come first.
                List<DespachoLista> lista = DespachoLogica.ObtenerDespachos(CUITsDespachantes, User).OrderByDescending(D => D.ID).ToList();
                return this.Request.CreateResponse(HttpStatusCode.OK, lista);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(String))]
        [HttpPost]
        // POST: api/Advanced/CancelarValidar
        [CustomAuthenticationFilter]
        public HttpResponseMessage CancelarValidar(int DespachoID)
        {
            try
            {
                // NoSetCamposExtendidos loads just the base row, which is all that is needed to
                // check ownership and change one state column.
                AutomatizadorMaria_DDT dto = DespachoDA.Seleccionar(DespachoID: DespachoID, NoSetCamposExtendidos: true).FirstOrDefault();
                // An unknown DespachoID skips the update but still gets 200 with the same message.
                if (dto != null)
                {
                    // Ownership is decided by the despacho's CDDTAGR matching one of the user's
                    // despachante CUITs.
                    if (!EsDeSusDespachantes(GetUsuarioLogueado(), dto.CDDTAGR)) { return SinPermiso(); }
                    // Only the validation state changes; the rest of the row is written back as
                    // loaded.
                    dto.EstadoValidacionID = (int)EstadoValidacion.ValidacionCancelada;
                    DespachoDA.Modificar(dto);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "Validación cancelada");
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(DespachoMariaView))]
        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/ObtenerDespachoDetalle
        public HttpResponseMessage ObtenerDespachoDetalle(int DespachoID)
        {
            try
            {
                // EsDespachoAjeno is false for a missing ID, so an unknown despacho passes this
                // check and ends in the not-found exception below, answered as 500.
                if (EsDespachoAjeno(GetUsuarioLogueado(), DespachoID)) { return SinPermiso(); }
                DespachoMariaView DespachoView = DespachoLogica.ObtenerDespacho(DespachoID);
                if (DespachoView == null) { throw new InvalidOperationException(string.Format("No se encontró el despacho ID {0}", DespachoID)); }
                return this.Request.CreateResponse(HttpStatusCode.OK, DespachoView);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }


        [ResponseType(typeof(EstadoValidacion))]
        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/ObtenerEstadoValidacion
        public HttpResponseMessage ObtenerEstadoValidacion(int DespachoID)
        {
            try
            {
                if (EsDespachoAjeno(GetUsuarioLogueado(), DespachoID)) { return SinPermiso(); }
                DespachoMariaView DespachoView = DespachoLogica.ObtenerDespacho(DespachoID);
                if (DespachoView == null) { throw new InvalidOperationException(string.Format("No se encontró el despacho ID {0}", DespachoID)); }
                //Calculo los minutos restantes para responder la pregunta
                DateTime? FechaUltimoEvento = ProcesoDespachoDA.ObtenerFechaUltimoEvento(DespachoID);
                // With no recorded event, MinutosRestantes keeps whatever value ObtenerDespacho
                // gave the view.
                if (FechaUltimoEvento.HasValue)
                {
                    // Default answer window from EventsUtils, replaced by the
                    // TiempoRespuestaMinutos setting when it parses; a non-numeric setting
                    // silently keeps the default.
                    int MinutosResponder = EventsUtils.CantidadMinutosResponderPregunta();
                    string MinutosConfig = ConfiguracionUtils.ObtenerValor("TiempoRespuestaMinutos");
                    if (MinutosConfig != null)
                    {
                        try { MinutosResponder = int.Parse(MinutosConfig); }
                        catch (Exception) { }
                    }

                    // Example: last event at 10:00 with 30 minutes gives a deadline of 10:30.
                    DateTime fechaMaxima = FechaUltimoEvento.Value.AddMinutes(MinutosResponder);

                    // With the 10:30 deadline and now at 10:12:06, TotalMinutes is 17.9 and the
                    // cast truncates it to 17; past the deadline the value goes negative.
                    // DateTime.Now is local time, so the stored event date is compared as local
                    // time.
                    DespachoView.MinutosRestantes = (int)(fechaMaxima - DateTime.Now).TotalMinutes;
                }

                // Only the progress fields of the view are copied into the API type; the rest of
                // DespachoMariaView is not exposed here.
                EstadoValidacionApi Estado = new EstadoValidacionApi();
                Estado.VentanaMaria = DespachoView.VentanaMaria;
                Estado.ItemActual = DespachoView.ItemActual;
                Estado.PorcentajeProgreso = DespachoView.PorcentajeProgreso;
                Estado.DescripcionProgreso = DespachoView.DescripcionProgreso;
                Estado.CantidadItems = DespachoView.CantidadItems;
                Estado.MinutosRestantes = DespachoView.MinutosRestantes;

                return this.Request.CreateResponse(HttpStatusCode.OK, Estado);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/DescargarPDFOficializado
        public HttpResponseMessage DescargarPDFOficializado(string NroDespacho)
        {
            try
            {
                // El número es el del despacho (IDDT) en la lista de los despachantes del usuario.
                List<string> CUITsDespachantes = GetUsuarioLogueado().Despachantes.Select(D => D.CUIT).ToList();
                // A number that exists but belongs to another despachante and a number that does
                // not exist both get 403, so the check does not reveal which case applies.
                if (!DespachoDA.Seleccionar(NoSetCamposExtendidos: true, Despachantes: CUITsDespachantes, IDDT: NroDespacho).Any()) { return SinPermiso(); }
                byte[] response = DespachoUtils.ObtenerPDF(NroDespacho);
                // A missing PDF is reported as 500 with a fixed text rather than as 404.
                if (response == null)
                {
                    MyLog.getLog().Error("Couldn't find file");
                    return this.Request.CreateResponse(HttpStatusCode.InternalServerError, "Couldn't find file");
                }

                // The bytes are sent as an attachment named after the despacho number, with a
                // generic binary content type, so clients save rather than render it.
                var result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new ByteArrayContent(response);
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
                result.Content.Headers.ContentDisposition.FileName = NroDespacho + ".pdf";
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                return result;
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }

        }


        [ResponseType(typeof(List<ConversionLicenciaApi>))]
        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/ObtenerConversionesLicencia
        public HttpResponseMessage ObtenerConversionesLicencia()
        {
            try
            {
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                List<string> CUITsDespachantes = User.Despachantes.Select(D => D.CUIT).ToList();
                // Conversions are filtered by the user's despachante CUITs, so a user sees those
                // queued by other users of the same despachante too.
                List<ConversionLicenciaApi> Conversiones = ConversionLicenciaDA.Seleccionar(CuitDespachantes: CUITsDespachantes)
                    .Select(x => new ConversionLicenciaApi
                    {
                        AutomatizadorMaria_DDTID = x.AutomatizadorMaria_DDTID,
                        CuitDespachante = x.CuitDespachante,
                        ID = x.ID,
                        NroDespacho = x.NroDespacho,
                        Subregimen = x.Subregimen,
                        EstadoConversionLicenciaID = x.EstadoConversionLicenciaID,
                        EstadoConversionLicencia = x.EstadoConversionLicencia,
                        Error = x.Error,
                        Progreso = x.Progreso,
                        DescripcionProgreso = x.DescripcionProgreso,
                        UserId = x.UserId
                    })
                    .ToList();

                return this.Request.CreateResponse(HttpStatusCode.OK, Conversiones);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(List<ConversionLicenciaApi>))]
        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/ObtenerConversionLicencia
        public HttpResponseMessage ObtenerConversionLicencia(int ConversionLicenciaID)
        {
            try
            {
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                // Filtering by both the ID and the CUITs means another despachante's conversion,
                // like an unknown ID, yields null, sent as 200 with an empty body.
                ConversionLicenciaApi Conversion = ConversionLicenciaDA.Seleccionar(ConversionLicenciaID: ConversionLicenciaID, CuitDespachantes: User.Despachantes.Select(D => D.CUIT).ToList())
                    .Select(x => new ConversionLicenciaApi
                    {
                        AutomatizadorMaria_DDTID = x.AutomatizadorMaria_DDTID,
                        CuitDespachante = x.CuitDespachante,
                        ID = x.ID,
                        NroDespacho = x.NroDespacho,
                        Subregimen = x.Subregimen,
                        EstadoConversionLicenciaID = x.EstadoConversionLicenciaID,
                        EstadoConversionLicencia = x.EstadoConversionLicencia,
                        Error = x.Error,
                        Progreso = x.Progreso,
                        DescripcionProgreso = x.DescripcionProgreso,
                        UserId = x.UserId
                    })
                    .FirstOrDefault();

                return this.Request.CreateResponse(HttpStatusCode.OK, Conversion);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(List<ConversionLicenciaApi>))]
        [CustomAuthenticationFilter]
        [HttpPost]
        // POST: api/Advanced/ConvertirLicenciaGeneral
        public HttpResponseMessage ConvertirLicenciaGeneral(string NroDespacho, string Destinacion, string CuitDespachante)
        {
            try
            {
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                // The CUIT given by the caller must belong to one of the user's despachantes
                // before anything is stored.
                if (!EsDeSusDespachantes(User, CuitDespachante)) { return SinPermiso(); }

                ConversionLicencia conv = new ConversionLicencia();
                conv.NroDespacho = NroDespacho;
                conv.Subregimen = Destinacion;
                conv.CuitDespachante = CuitDespachante;
                // New conversions always start as ConversionPendiente and record the requesting
                // user.
                conv.EstadoConversionLicenciaID = (int)EstadoConversionLicencia.ConversionPendiente;
                conv.UserId = User.UserId;

                ConversionLicenciaDA.Insertar(conv);


                // The reply is built from conv after Insertar, so it reflects whatever values the
                // object holds once stored.
                return this.Request.CreateResponse(HttpStatusCode.OK, 
                    new ConversionLicenciaApi
                    {
                        AutomatizadorMaria_DDTID = conv.AutomatizadorMaria_DDTID,
                        CuitDespachante = conv.CuitDespachante,
                        ID = conv.ID,
                        NroDespacho = conv.NroDespacho,
                        Subregimen = conv.Subregimen,
                        EstadoConversionLicenciaID = conv.EstadoConversionLicenciaID,
                        EstadoConversionLicencia = conv.EstadoConversionLicencia,
                        Error = conv.Error,
                        Progreso = conv.Progreso,
                        DescripcionProgreso = conv.DescripcionProgreso,
                        UserId = conv.UserId
                    });
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(List<PerfilVentanasMaria>))]
        [CustomAuthenticationFilter]
        [HttpGet]
        // GET: api/Advanced/ObtenerPerfiles
        public HttpResponseMessage ObtenerPerfiles()
        {
            try
            {
                Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario User = GetUsuarioLogueado();
                // Profiles are scoped by the user's own UserId, not by despachante CUITs.
                List<PerfilVentanasMaria> Respuesta = PerfilVentanasMariaDA.Seleccionar(UserId: User.UserId);
                return this.Request.CreateResponse(HttpStatusCode.OK, Respuesta);
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }


        [ResponseType(typeof(String))]
        [HttpPost]
        // POST: api/Advanced/CancelarOficializar
        [CustomAuthenticationFilter]
        public HttpResponseMessage CancelarOficializar(int DespachoID)
        {
            try
            {
                // Same flow as CancelarValidar, but it changes the oficialización state instead of
                // the validation state.
                AutomatizadorMaria_DDT dto = DespachoDA.Seleccionar(DespachoID: DespachoID, NoSetCamposExtendidos: true).FirstOrDefault();
                // An unknown DespachoID again skips the update and still gets 200.
                if (dto != null)
                {
                    if (!EsDeSusDespachantes(GetUsuarioLogueado(), dto.CDDTAGR)) { return SinPermiso(); }
                    dto.EstadoOficializacionID = (int)EstadoOficializacion.OficializacionCancelada;
                    DespachoDA.Modificar(dto);
                }
                return this.Request.CreateResponse(HttpStatusCode.OK, "Oficialización cancelada");
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }

        [ResponseType(typeof(String))]
        [CustomAuthenticationFilter]
        [HttpPost]
        // POST: api/Advanced/EliminarDespachos
        public HttpResponseMessage EliminarDespachos(List<int> DespachosID)
        {
            try
            {
                // A null list makes the Any call below throw, which ends as a 500.
                UtilidadesUsuario User = GetUsuarioLogueado();
                // Un ID que ya no existe no tiene nada que borrar; los demás deben ser de sus despachantes, o no se borra ninguno.
                if (DespachosID.Any(ID => EsDespachoAjeno(User, ID))) { return SinPermiso(); }
                // Each despacho is reloaded, and any ID that no longer exists is skipped instead
                // of failing.
                foreach (int ID in DespachosID)
                {
                    AutomatizadorMaria_DDT dto = DespachoDA.Seleccionar(DespachoID: ID, NoSetCamposExtendidos: true).FirstOrDefault();
                    if (dto == null) { continue; }

                    // Rows keyed by the despacho ID are deleted table by table, and the despacho
                    // row itself goes last at the end; new dependent tables belong before that
                    // final call. Nothing here wraps the deletes in a transaction, so a failure
                    // leaves earlier deletions in place.
                    ProcesoDespachoDA.Eliminar(dto.ID);
                    ArchivoDespachoDA.EliminarPorDespacho(dto.ID);
                    Item_Ventajas_SRG_DA.EliminarPorDespacho(dto.ID);
                    Item_Subitems_SBT_DA.EliminarPorDespacho(dto.ID);
                    Item_Liquidacion_LQA_DA.EliminarPorDespacho(dto.ID);
                    Despacho_Pagos_LPP_DA.EliminarPorDespacho(dto.ID);
                    Despacho_LiquidacionTotal_LIT_DA.EliminarPorDespacho(dto.ID);
                    Despacho_Impresion_IMP_DA.EliminarPorDespacho(dto.ID);
                    Despacho_IEXTS_DA.EliminarPorDespacho(dto.ID);
                    Despacho_Documentos_DVD_DA.EliminarPorDespacho(dto.ID);
                    Despacho_JurisdiccionesIngresosBrutos_DIB_DA.EliminarPorDespacho(dto.ID);
                    Despacho_DiasNoHabiles_DHA_DA.EliminarPorDespacho(dto.ID);
                    Despacho_Cancelaciones_DCN_DA.EliminarPorDespacho(dto.ID);
                    Despacho_InformacionComplementaria_CPL_DA.EliminarPorDespacho(dto.ID);
                    Despacho_IngresosBrutos_CIB_DA.EliminarPorDespacho(dto.ID);
                    Despacho_DocumentosPresentar_CCM_DA.EliminarPorDespacho(dto.ID);
                    Despacho_Bultos_BUL_DA.EliminarPorDespacho(dto.ID);
                    Item_ART_DA.EliminarPorDespacho(dto.ID);
                    Despacho_TPR_DA.EliminarPorDespacho(ID);
                    DespachoDA.Eliminar(dto.ID);
                }
                // The same singular message is returned whatever the number of IDs.
                return this.Request.CreateResponse(HttpStatusCode.OK, "Despacho eliminado correctamente.");
            }
            catch (Exception e)
            {
                MyLog.getLog().Error(e.Message, e);
                return this.Request.CreateResponse(HttpStatusCode.InternalServerError, e);
            }
        }


        private UtilidadesUsuario GetUsuarioLogueado()
        {
            // Web API keeps the current HttpRequestMessage in HttpContext.Items under this key; it
            // is read back here so TokenManager can take the token from it.
            var context = HttpContext.Current.Items["MS_HttpRequestMessage"] as HttpRequestMessage;
            var tokens = TokenManager.GetTokenAndUser(context);
            // Item2 of the pair returned by TokenManager is what LoginUtils uses to load the user
            // and its Despachantes.
            return LoginUtils.ObtenerUsuarioLogin(tokens.Item2);
        }

        /// <summary>Si el CUIT es de uno de los despachantes del usuario.</summary>
        private static bool EsDeSusDespachantes(UtilidadesUsuario User, string CuitDespachante)
        {
            // Both sides are trimmed, so "123 " and "123" match; a null CUIT is compared as an
            // empty string and matches only a despachante with a blank CUIT.
            return User.Despachantes.Any(D => D.CUIT.Trim() == (CuitDespachante ?? "").Trim());
        }

        /// <summary>Si el despacho existe y no es de uno de los despachantes del usuario.</summary>
        private static bool EsDespachoAjeno(UtilidadesUsuario User, int DespachoID)
        {
            // Any over the selected rows is false when no row is found, so a missing despacho
            // never counts as foreign; callers that need it deal with null themselves.
            return DespachoDA.Seleccionar(DespachoID: DespachoID, NoSetCamposExtendidos: true).Any(D => !EsDeSusDespachantes(User, D.CDDTAGR));
        }

        private HttpResponseMessage SinPermiso()
        {
            // Shared 403 reply used by every ownership check in the controller, always with the
            // same despachante message.
            return this.Request.CreateResponse(HttpStatusCode.Forbidden, "Su usuario no tiene permisos sobre este despachante.");
        }


    }
}
