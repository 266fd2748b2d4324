/*
 * Loads despacho records from the data-access classes, turns them into a detail view or list rows,
 * and starts their validation. ObtenerDespacho reads the DDT row and its items first, since every
 * later step keys off its IDs and state fields. If the automation is idle on that despacho, it
 * loads the detail lists and runs the validity checks. If it is busy, it reads only the latest
 * progress entry. It then appends notifications and, while a question is pending, takes the latest
 * event and builds and stores the matching window. ObtenerDespachos derives a status badge, a
 * progress bar and a minutes-left text per row from the two state fields, and Validar resets those
 * state fields before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.AutomatizadorMaria.Datos.DA;
using Privenex.AutomatizadorMaria.Datos.DA.Despacho;
using Privenex.AutomatizadorMaria.Datos.MariaDA;
using Privenex.AutomatizadorMaria.Modelo.Enum;
using Privenex.AutomatizadorMaria.Modelo.Listas;
using Privenex.AutomatizadorMaria.Modelo.MariaModel;
using Privenex.AutomatizadorMaria.Modelo.MariaModel.Eventos;
using Privenex.AutomatizadorMaria.Modelo.Model;
using Privenex.AutomatizadorMaria.Modelo.Utils;
using Privenex.AutomatizadorMaria.Modelo.Ventanas;
using Privenex.AutomatizadorMaria.Modelo.View;
using Privenex.Utilidades.General;
using Privenex.Utilidades.General.Entidades.Login;
using System.Configuration;
using Privenex.Utilidades.General.Entidades.WebUtils;

namespace Privenex.AutomatizadorMaria.Logica
{
    /// <summary>
    /// Holds no state of its own; each method works only through the static DA classes, the app
    /// configuration and the local clock.
    /// </summary>
    public static class DespachoLogica
    {
        /// <summary>
        /// Expects DespachoID to match a stored row, because DDT is read without a null check
        /// throughout the rest of the method.
        /// </summary>
        public static DespachoMariaView ObtenerDespacho(int DespachoID)
        {
            var DespachoMaria = new DespachoMariaView();
            // Takes only the first row returned for this ID, with BooleanoNOVento and
            // BooleanoSinBloqueoLectura both passed as true.
            DespachoMaria.DDT = DespachoDA.Seleccionar(DespachoID: DespachoID, BooleanoNOVento: true, BooleanoSinBloqueoLectura: true).FirstOrDefault();
            // A row from Despacho_IEXTS_DA replaces the stored Referencia with its REF; with no
            // row, the stored Referencia stays as it is.
            var ImpoExpoWs = Despacho_IEXTS_DA.Seleccionar(DespachoID: DespachoID).FirstOrDefault();
            if (ImpoExpoWs!=null)
            {
                DespachoMaria.DDT.Referencia = ImpoExpoWs.REF;
            }
            // Items load in both branches below, so the Certificacion_Pac windows further down can
            // still get ART while the automation is working.
            DespachoMaria.ART = Item_ART_DA.Seleccionar(ADTDID: DespachoID);

            // Idle check: neither state value is in its "working" set. A null state never equals
            // an enum value cast to int, so a despacho with both states null counts as idle.
            if (!EstadosValidacionUtils.ObtenerEstadosValidando().Any(E => (int)E == DespachoMaria.DDT.EstadoValidacionID) 
                && !EstadosOficializacionUtils.ObtenerEstadosOficializando().Any(E => (int)E == DespachoMaria.DDT.EstadoOficializacionID))
            {
                //Desde aca va si el automatizador no esta trabajando en el despacho
                DespachoMaria.CPL = Despacho_InformacionComplementaria_CPL_DA.Seleccionar(ADTDID: DespachoMaria.DDT.ID);
                // These detail lists load only in the idle branch, yet the event windows further
                // down read DVD, so they see whatever DVD holds when this branch was skipped.
                DespachoMaria.BUL = Despacho_Bultos_BUL_DA.Seleccionar(ADTDID: DespachoMaria.DDT.ID);
                DespachoMaria.DVD = Despacho_Documentos_DVD_DA.Seleccionar(ADTDID: DespachoMaria.DDT.ID);
                // Invoices are matched by the exact, case-sensitive code "FACTURACOMERCIAL" with
                // no trimming, unlike the transport-document lookup further down.
                DespachoMaria.Facturas = DespachoMaria.DVD.Where(D => D.CDVDDOC == "FACTURACOMERCIAL").ToList();
                DespachoMaria.TRC = Despacho_CuentasTerceros_TRC_DA.Seleccionar(ADTDID: DespachoID);
                //Tengo todas las ventajas del despacho
                var SRG = Item_Ventajas_SRG_DA.Seleccionar(ADTDID: DespachoMaria.DDT.ID);
                //Recorro todos los items, le asigno las ventajas del despacho correspondientes, y voy agregando los items a una lista que si muestro en pantalla
                foreach (var ART in DespachoMaria.ART)
                {
                    // Advantages are tied to an item by comparing both NART strings as integers,
                    // so "003" and "3" both parse to 3 and match; a non-numeric NART throws
                    // FormatException here.
                    ART.Ventajas = SRG.Where(V => int.Parse(V.NART) == int.Parse(ART.NART)).Select(V => V.CSRG).ToList();
                }
                // A second pass builds one associated-data entry per item, in the same order as
                // ART.
                foreach (var ART in DespachoMaria.ART)
                {
                    var ItemDatosAsociados = new Items_DatosAsociadosView();
                    ItemDatosAsociados.AutomatizadorMaria_ARTID = ART.ID;
                    ItemDatosAsociados.Lista = ART.LISTA;
                    // NARTEXT must parse as an int, for example "12" gives NroItem 12; any other
                    // text throws and stops the whole method.
                    ItemDatosAsociados.NroItem = int.Parse(ART.NARTEXT);
                    ItemDatosAsociados.Origen = ART.CARTPAYORI;
                    ItemDatosAsociados.Posicion = ART.IESPNCE;
                    ItemDatosAsociados.Procedencia = ART.CARTPAYPRC;
                    // Recomputes the same advantage list as the loop above, using the same numeric
                    // NART match.
                    ItemDatosAsociados.Ventajas = SRG.Where(V => int.Parse(V.NART) == int.Parse(ART.NART)).Select(V => V.CSRG).ToList();
                    // Complementary-information rows are attached per item with the same integer
                    // NART comparison used for advantages.
                    ItemDatosAsociados.InformacionAdicional = DespachoMaria.CPL.Where(C => int.Parse(C.NART) == int.Parse(ART.NART)).ToList();
                    // Each entry is added before the validity check runs, so the check sees every
                    // item.
                    DespachoMaria.ItemsDatosAsociados.Add(ItemDatosAsociados);
                }
                //Chequeo todos los datos

                DespachoDatosValidosUtils.ChequearDatosValidos(DespachoMaria);
            }
            else
            {
                // Working branch: only the latest history entry is read, without the
                // ExceptoTareasFinalizadas argument that the list method passes.
                var HistorialAccion = HistorialAccionDA.SeleccionarUltimo(ADTDID: DespachoMaria.DDT.ID);
                DespachoMaria.ItemActual = HistorialAccion.ItemActual;
                try
                {
                    // Progreso goes through ToString and int.Parse, so "45" gives 45, but "45.5"
                    // or an empty value fails; the catch then leaves PorcentajeProgreso at its
                    // default.
                    DespachoMaria.PorcentajeProgreso = int.Parse(HistorialAccion.Progreso.ToString());
                }
                catch (Exception)
                {
                    //NO ES NUMERICO EL PORCENTAJE Y ROMPE
                }
                // The description is copied even when the percentage could not be parsed.
                DespachoMaria.DescripcionProgreso = HistorialAccion.DescripcionProgreso;
            }

            // Notifications are gathered once by the despachante code CDDTAGR and once by the
            // NDDTIMMIOE code; both results are appended with no de-duplication.
            DespachoMaria.UltimasNotificaciones.AddRange(NotificacionMariaDA.SeleccionarPorDespachante(new List<string>() { DespachoMaria.DDT.CDDTAGR }).Select(N => N.ToView()).ToList());
            DespachoMaria.UltimasNotificaciones.AddRange(NotificacionMariaDA.SeleccionarPorImpoExpo(new List<string>() { DespachoMaria.DDT.NDDTIMMIOE }).Select(N => N.ToView()).ToList());

            //PROCESAR_EVENTOS
            if (DespachoMaria.DDT.EstadoValidacionID == (int)EstadoValidacionEnum.Consultando_Maria || DespachoMaria.DDT.EstadoOficializacionID == (int)EstadoOficializacionEnum.Consultando_Maria)
            {
                //INICIO - Plataforma (Pregunta)
                var Source = int.Parse(ConfigurationManager.AppSettings["Source"]);
                // Pending-question path: the process row for this despacho provides the Terminal
                // and ID used to read its most recent event.
                var Proceso = ProcesoDespachoDA.Seleccionar(DespachoID: DespachoID).FirstOrDefault();
                var ultimoEvento = EventsDA.SeleccionarUltimoEvento(Proceso.ID);
                // The raw event record is parsed into an Evento so that its Source, Destination
                // and ID can be compared.
                Evento eventoUltimo = EventsUtils.ParsearEvents(ultimoEvento);
                // The event is handled only when it came from the process's terminal and is
                // addressed to this app's "Source" setting; otherwise VentanaMaria is left unset.
                if (eventoUltimo.Source == Proceso.Terminal && eventoUltimo.Destination == Source)
                {
                    // The event is marked served as soon as it is accepted, before the window is
                    // built or inserted.
                    EventsDA.MarcarServido(eventoUltimo.ID);
                    // The window type comes from the event; only the types checked below get extra
                    // data, and all of them get the common fields at the end.
                    var ventanaEventos = EventsUtils.ObtenerVentanaMariaEvents(eventoUltimo);
                    if (ventanaEventos is VentanaMaria_Documentos || ventanaEventos is VentanaMaria_Documentos_Error)
                    {
                        // Every provider document for the despacho becomes one DocumentoPresentar
                        // on either the normal or the error documents window.
                        var DocumentosProveedorDespachoMaria = Despacho_DocumentosDA.Seleccionar(DespachoID);
                        foreach (var DocumentoProveedorDespachoMaria in DocumentosProveedorDespachoMaria)
                        {
                            DocumentoPresentar DocumentoPresentar = new DocumentoPresentar();
                            DocumentoPresentar.ID = DocumentoProveedorDespachoMaria.ID;
                            // NARTTEXT must be numeric; for example, "7" gives NroItem 7.
                            DocumentoPresentar.NroItem = int.Parse(DocumentoProveedorDespachoMaria.NARTTEXT);
                            DocumentoPresentar.CodigoDocumento = DocumentoProveedorDespachoMaria.DOCUMENTO;
                            DocumentoPresentar.DescripcionDocumento = DocumentoProveedorDespachoMaria.DESCRIPT;
                            DocumentoPresentar.Tag = DocumentoProveedorDespachoMaria.TAG;
                            // The two window types get identical data; only the cast target
                            // differs.
                            if (ventanaEventos is VentanaMaria_Documentos)
                            {
                                ((VentanaMaria_Documentos)ventanaEventos).DocumentosPresentar.Add(DocumentoPresentar);
                            }
                            else if (ventanaEventos is VentanaMaria_Documentos_Error)
                            {
                                ((VentanaMaria_Documentos_Error)ventanaEventos).DocumentosPresentar.Add(DocumentoPresentar);
                            }
                        }
                        //Le agrego una ventana de mis documentos que tengo acutalmente
                        if (ventanaEventos is VentanaMaria_Documentos)
                        {
                            ((VentanaMaria_Documentos)ventanaEventos).DocumentosCargados = DespachoMaria.DVD;
                        }
                        else if (ventanaEventos is VentanaMaria_Documentos_Error)
                        {
                            ((VentanaMaria_Documentos_Error)ventanaEventos).DocumentosCargados = DespachoMaria.DVD;
                        }
                    }
                    else if (ventanaEventos is VentanaMaria_Manifiesto_Bultos)
                    {
                        ((VentanaMaria_Manifiesto_Bultos)ventanaEventos).CodigoPuertoAeropuerto = DespachoMaria.DDT.CDDTPFXTIT;
                        ((VentanaMaria_Manifiesto_Bultos)ventanaEventos).ValorDocumentoTransporte = DespachoMaria.DDT.CDDTCRPZN1;
                        // The transport document is found by its trimmed, upper-cased code, so "
                        // guia/conocimient " matches; only the first match is used, and with none,
                        // PresenciaDocumentoTransporte stays unset.
                        var DocumentoTransporte = DespachoMaria.DVD.Where(D => D.CDVDDOC.Trim().ToUpper() == "GUIA/CONOCIMIENT").FirstOrDefault();
                        if (DocumentoTransporte != null)
                        {
                            ((VentanaMaria_Manifiesto_Bultos)ventanaEventos).PresenciaDocumentoTransporte = DocumentoTransporte.CDVDPRSDOC;
                        }
                    }
                    else if (ventanaEventos is VentanaMaria_Manifiesto_Bultos_Error)
                    {
                        ((VentanaMaria_Manifiesto_Bultos_Error)ventanaEventos).CodigoPuertoAeropuerto = DespachoMaria.DDT.CDDTPFXTIT;
                        ((VentanaMaria_Manifiesto_Bultos_Error)ventanaEventos).ValorDocumentoTransporte = DespachoMaria.DDT.CDDTCRPZN1;
                        // Same lookup as for the normal bultos window, applied to the error
                        // variant.
                        var DocumentoTransporte = DespachoMaria.DVD.Where(D => D.CDVDDOC.Trim().ToUpper() == "GUIA/CONOCIMIENT").FirstOrDefault();
                        if (DocumentoTransporte != null)
                        {
                            ((VentanaMaria_Manifiesto_Bultos_Error)ventanaEventos).PresenciaDocumentoTransporte = DocumentoTransporte.CDVDPRSDOC;
                        }
                    }
                    else if (ventanaEventos is VentanaMaria_Certificacion_Pac)
                    {
                        //Le cargo los items
                        ((VentanaMaria_Certificacion_Pac)ventanaEventos).Items = DespachoMaria.ART;
                    }
                    else if (ventanaEventos is VentanaMaria_Certificacion_Pac_Error)
                    {
                        //Le cargo los items
                        ((VentanaMaria_Certificacion_Pac_Error)ventanaEventos).Items = DespachoMaria.ART;
                    }
                    // Applied to every window type: the despacho ID is set, then the window is
                    // inserted with its hash, and the returned row ID is kept.
                    ventanaEventos.DespachoID = DespachoID;
                    // ObtenerHash and Insertar both run before Despacho is attached on the next
                    // line, so they see the window without it.
                    ventanaEventos.VentanaMariaID = VentanaMariaDA.Insertar(ventanaEventos, VentanaMariaLogica.ObtenerHash(ventanaEventos));
                    ventanaEventos.Despacho = DespachoMaria.DDT;
                    // The finished window is exposed on the view only when an event was accepted
                    // above.
                    DespachoMaria.VentanaMaria = ventanaEventos;
                }
            }

            //BLOQUE PARA GUARDAR COORDINADOR_URL
            if(DespachoMaria.DDT.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializando)
            {
                // While officializing, the coordinator URL and the remaining session seconds come
                // from the Simstatus row of the latest process's terminal; a missing process or
                // status row leaves both at their defaults.
                var proceso = ProcesoDA.SeleccionarUltimo(DespachoMaria.DDT.ID);
                if(proceso != null)
                {
                    var simStatus = SimstatusDA.SeleccionarPorTerminal(proceso.Terminal);
                    if(simStatus != null)
                    {
                        DespachoMaria.Coordinador_URL = simStatus.Coordinador_URL;
                        DespachoMaria.Coordinador_SegundosRestantes = simStatus.Coordinador_SegundosRestantesSesion;
                    }
                }
            }

            return DespachoMaria;
        }
        /// <summary>
        /// Despachantes is passed to the DA as the filter, null included. UsuarioLogueado must be
        /// non-null and must list a despachante for each row's CDDTAGR, since its name is read
        /// without a check.
        /// </summary>
        public static List<DespachoLista> ObtenerDespachos(List<string> Despachantes = null, UtilidadesUsuario UsuarioLogueado = null)
        {
            var DespachosLista = new List<DespachoLista>();
            List<AutomatizadorMaria_DDT> Despachos = DespachoDA.Seleccionar(Despachantes: Despachantes);
            foreach (var Despacho in Despachos)
            {
                DespachoLista DespachoLista = new DespachoLista();
                DespachoLista.ID = Despacho.ID;
                DespachoLista.IdentificadorPropio = Despacho.IEXT;
                DespachoLista.NumeroProvisorio = Despacho.IDDT;
                DespachoLista.Destinacion = Despacho.ISTA;
                // The user's CUIT is trimmed before comparing, but the despacho's CDDTAGR is not,
                // so trailing spaces on CDDTAGR prevent a match.
                DespachoLista.Despachante = UsuarioLogueado.Despachantes.Where(D => D.CUIT.Trim() == Despacho.CDDTAGR).FirstOrDefault().Nombre;
                DespachoLista.ImpoExpo = Despacho.LDDTNOMIOE;
                DespachoLista.CompradorVendedor = Despacho.LDDTNOMFOD;
                DespachoLista.Aduana = DatosGenericosUtils_Estaticos.ObtenerAduanaPorCodigo(Despacho.CDDTBUR);
                // The officialization state takes precedence: once it is set, the validation state
                // no longer picks the badge.
                if (Despacho.EstadoOficializacionID == null)
                {
                    if (Despacho.EstadoValidacionID == null)
                    {
                        // Badge IDs 1–6 come from the validation state. For example, a null
                        // officialization state with EstadoValidacionID Validado yields ID 6,
                        // "Validado". A state that matches no branch leaves Estado unset.
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 1;
                        DespachoLista.Estado.Texto = "Sin Validar";
                        DespachoLista.Estado.IconoFontAwesome = "fab fa-font-awesome-flag";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#a8a8a8";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#a8a8a8";
                    }
                    else if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Acciones_Automatizador_Maria_Presentadas || Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Validando)
                    {
                        // Two different validation states share this single "Validando" badge.
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 2;
                        DespachoLista.Estado.Texto = "Validando";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-spinner fa-spin";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#0c904c";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#0c904c";
                    }
                    else if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Consultando_Maria)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 3;
                        DespachoLista.Estado.Texto = "Esperando Respuesta";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-hand-point-up";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#006e9f";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#006e9f";
                    }
                    else if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Cancelando)
                    {
                        // Cancelando reuses the Validando spinner and green color but has its own
                        // ID, 4.
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 4;
                        DespachoLista.Estado.Texto = "Cancelando";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-spinner fa-spin";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#0c904c";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#0c904c";                        
                    }
                    else if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Error_Validacion)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 5;
                        DespachoLista.Estado.Texto = "Error Validacion";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-exclamation";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#be0000";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#be0000";
                    }
                    else if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Validado)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 6;
                        DespachoLista.Estado.Texto = "Validado";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-check";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#298b00";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#298b00";
                    }
                }
                else
                {
                    // Three officialization states collapse into the single "Oficializando" badge,
                    // ID 7.
                    if (Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Acciones_Automatizador_Maria_Presentadas
                    || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializando
                    || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializacion_Aceptada)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 7;
                        DespachoLista.Estado.Texto = "Oficializando";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-sync fa-spin";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#ac6d09";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#ac6d09";
                    }
                    else if (Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Error_Oficializacion)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 8;
                        DespachoLista.Estado.Texto = "Error Oficializacion";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-exclamation";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#be0000";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#be0000";
                    }
                    else if (Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Consultando_Maria)
                    {
                        // Same text, icon and color as the validation wait badge, but with ID 9
                        // instead of 3 so the two phases stay distinguishable.
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 9;
                        DespachoLista.Estado.Texto = "Esperando Respuesta";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-hand-point-up";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#006e9f";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#006e9f";
                    }
                    else if (Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializado)
                    {
                        DespachoLista.Estado = new WebUtilsListaCampoEstado();
                        DespachoLista.Estado.ID = 10;
                        DespachoLista.Estado.Texto = "Oficializado";
                        DespachoLista.Estado.IconoFontAwesome = "fas fa-certificate";
                        DespachoLista.Estado.ColorHexadecimalTexto = "#cfbc1d";
                        DespachoLista.Estado.ColorHexadecimalIcono = "#cfbc1d";
                    }
                }
                //Chequear si es un estado de automatizador trabajando, y si es mostrarle el porcentaje  y el texto de progreso.
                if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Validando
                || Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Acciones_Automatizador_Maria_Presentadas
                || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Acciones_Automatizador_Maria_Presentadas
                || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializando
                || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Oficializacion_Aceptada)
                {
                    // Progress comes from the latest history entry with finished tasks included
                    // (ExceptoTareasFinalizadas false). The check looks at either state field, so
                    // it covers both phases.
                    var HistorialAccion = HistorialAccionDA.SeleccionarUltimo(ADTDID: Despacho.ID, ExceptoTareasFinalizadas: false);
                    // Parsed as a double, so "37.5" gives 37.5, read with the current culture's
                    // format; unlike the detail method, there is no catch here.
                    DespachoLista.Estado.BarraProgreso_Porcentaje = double.Parse(HistorialAccion.Progreso.ToString());
                    DespachoLista.Estado.BarraProgreso_Texto = HistorialAccion.DescripcionProgreso;
                }

                //Si se espera la respuesta de la pregunta, añadir a la descripcion los minutos restantes
                if (Despacho.EstadoValidacionID == (int)EstadoValidacionEnum.Consultando_Maria || Despacho.EstadoOficializacionID == (int)EstadoOficializacionEnum.Consultando_Maria)
                {
                    // No last-event date means no minutes-left text is added.
                    var FechaUltimoEvento = ProcesoDespachoDA.ObtenerFechaUltimoEvento(Despacho.ID);
                    if (FechaUltimoEvento != null)
                    {
                        // The default from EventsUtils is replaced by the "TiempoRespuestaMinutos"
                        // setting when that setting parses as an int; an unparsable value keeps
                        // the default.
                        int CantidadMinutosResponder = EventsUtils.CantidadMinutosResponderPregunta();
                        var ConfigMinutosResponder = ConfiguracionUtils.ObtenerValor("TiempoRespuestaMinutos");
                        if (ConfigMinutosResponder != null)
                        {
                            try
                            {
                                CantidadMinutosResponder = int.Parse(ConfigMinutosResponder);
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // The deadline is the last event time plus the allowed minutes, for
                        // example 10:00 + 15 = 10:15.
                        DateTime FechaMaximaResponderPregunta = FechaUltimoEvento.Value.AddMinutes(CantidadMinutosResponder);
                        // The cast truncates toward zero. At 10:07:40 there are 7.33 minutes left,
                        // shown as 7. Past the deadline the value turns negative, and anything
                        // between -1 and 1 shows as 0.
                        int CantidadMinutosRestantes = (int)(FechaMaximaResponderPregunta - DateTime.Now).TotalMinutes;
                        // The singular wording is used only for exactly 1; 0 and negative values
                        // take the plural.
                        if(CantidadMinutosRestantes == 1)
                        {
                            // The minutes text is appended after an HTML line break inside the
                            // badge text.
                            DespachoLista.Estado.Texto = DespachoLista.Estado.Texto + "<br/>" +  CantidadMinutosRestantes.ToString() + " minuto restante";
                        }
                        else
                        {
                            DespachoLista.Estado.Texto = DespachoLista.Estado.Texto + "<br/>" + CantidadMinutosRestantes.ToString() + " minutos restantes";
                        }
                    }
                }
                // A row is added for each despacho returned, whether or not a badge was assigned.
                DespachosLista.Add(DespachoLista);
            }
            return DespachosLista;
        }
        /// <summary>
        /// Does nothing when the despacho is already validating or officializing. Otherwise it
        /// clears the previous outcome, closes open processes, logs the action and saves the DDT
        /// last.
        /// </summary>
        public static void Validar(int DespachoID, UtilidadesUsuario Usuario, int? TipoValidacionID = null, int? PerfilID = null)
        {
            //Validar si ya no se esta validando y ni oficializando con el despacho
            var DDT = DespachoDA.Seleccionar(DespachoID: DespachoID, BooleanoNOVento: true).FirstOrDefault();
            // Same idle check as in ObtenerDespacho, run against a fresh read that uses only
            // BooleanoNOVento.
            if (!EstadosValidacionUtils.ObtenerEstadosValidando().Any(E => (int)E == DDT.EstadoValidacionID) 
                && !EstadosOficializacionUtils.ObtenerEstadosOficializando().Any(E => (int)E == DDT.EstadoOficializacionID))
            {
                // Starting validation also clears the officialization state, the error texts and
                // every acceptance flag, so earlier results do not carry into the new run.
                DDT.EstadoValidacionID = (int)EstadoValidacionEnum.Acciones_Automatizador_Maria_Presentadas;
                DDT.ErrorValidacion = "";
                DDT.ErrorValidacionAceptado = false;
                DDT.EstadoOficializacionID = null;
                DDT.ErrorOficializacion = "";
                DDT.ErrorOficializacionAceptado = false;
                DDT.ValidacionCorrectaAceptada = false;
                // The validation type and the profile are stored even when null, which overwrites
                // any earlier choice.
                DDT.TipoValidacionID = TipoValidacionID;
                DDT.PerfilVentanasMariaID = PerfilID;
                // Setting the profile object to null only happens when a new PerfilID is given.
                if(PerfilID != null)
                    DDT.PerfilVentanasMaria = null; //Para que cuando haga el update de este objeto lo tome como null
                //verificar si hay proceso activos y los finalizo
                ProcesoDespachoDA.FinalizarProcesos(DDT.ID);
                //inserto en el historial de acciones
                var HistorialAccion = new HistorialAcciones();
                // The history entry records the acting user, the validation type and the start
                // time from the local clock.
                HistorialAccion.AccionID = (int)AccionEnum.Validando;
                HistorialAccion.AutomatizadorMaria_DDTID = DDT.ID;
                HistorialAccion.FechaInicio = DateTime.Now;
                HistorialAccion.UserId = Usuario.UserId;
                HistorialAccion.TipoValidacionID = TipoValidacionID;
                // The history entry is inserted before the DDT is saved, and the processes are
                // already finalized by then; a failure at any step leaves the earlier steps in
                // place.
                HistorialAccionDA.Insertar(HistorialAccion);

                // All the state changes made above reach storage only through this single update.
                DespachoDA.Modificar(DDT);
            }
        }
    }
}
