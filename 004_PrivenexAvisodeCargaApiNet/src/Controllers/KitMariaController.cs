/*
 * Forwards customs queries, load-notice submissions and login registrations to a KitMaria client,
 * the AutoLoginV2 client library and the AvisoDeCargaDA, ConsultaManifiestoDA and ConsultaBultosDA
 * data classes, and wraps their results in HttpResponseMessage objects. Most actions follow one
 * path: reject an invalid ModelState with 400, build a fresh KitMaria or AutoLoginV2Api for the
 * request, call it once, and return either the whole response object or only its Msg text. The
 * controller has no fields, so requests share nothing except configuration values and whatever the
 * data classes keep. Two batch actions, ProcesarAvisosAVencer and
 * ProcesarNotificacionesCierreIngresoDeposito, probe database access first, load pending rows,
 * then query and record each row in turn.
 */
using Privenex.MyMaria.KitSock;
using Privenex.Util.Log;
using System;
using System.Net;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;
using System.Configuration;
using Privenex.AutoLoginV2.ClientLib;
using System.Data.SqlClient;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
  /// <summary>
  /// Every public action is POST except getUltimosAvisosRealizados, which is GET, and every one
  /// except Dummy carries CustomAuthenticationFilter. Several actions answer 200 even when the
  /// remote call fails, sending only rta.Msg as the body, so callers tell success from failure by
  /// the shape of the body and not by the status code.
  /// </summary>
  public class KitMariaController : ApiController
  {
    /// <summary>
    /// Runs a caratula query and a port-table lookup with literal arguments and answers with text;
    /// unlike the other actions it carries no CustomAuthenticationFilter.
    /// </summary>
    [ResponseType(typeof(List<RespuestaCaratula>))]
    [HttpPost()]
    public HttpResponseMessage Dummy()
    {
      HttpRequestMessage rq = Request;
      // The null-conditional keeps a request without a User-Agent header from throwing;
      // concatenating the null result leaves empty parentheses in the log.
      MyLog.getLog().Info("Dummy // [UserAgent]:(" + rq.Headers.UserAgent?.ToString() + ")");
      KitMaria kit = new KitMaria();
      RespuestaCaratula rta;
      try
      {
        // Any exception from the query, including one raised by reading Caratula.Despacho on a
        // response without a caratula, ends the action with the exception message as a 200 body.
        rta = kit.getCaratula("22777SIMI001202N", "777", "20000000001");
        var despacho = rta.Caratula.Despacho;
      }
      catch (Exception ex)
      {
        return Request.CreateResponse(ex.Message);
      }

      // This lookup runs only when the caratula query did not throw, and its result is filtered
      // whether or not rta.Exito is set.
      RespuestaConsultaTablaPOR rtaPuertos = kit.getTablaPOR("001");
      var puertos = "";
      if (rtaPuertos.Exito)
      {
        foreach (ConsultaPOR item in rtaPuertos.consultaPuertos)
        {
          // Contains is an ordinal, case-sensitive match. Each matching entry is appended as
          // '////' followed by CPOR, LPOR and CPORPAY separated by spaces, so two matches give
          // '////c1 l1 p1////c2 l2 p2', and no match leaves an empty string.
          if (item.LPOR.Contains("JAKARTA"))
          {
            puertos = puertos + "////" + item.CPOR + " " + item.LPOR + " " + item.CPORPAY;
          }
        }
      }


      // The port string is returned only when the caratula query reported success; otherwise the
      // body is the literal prefix followed by rta.Msg, still with status 200.
      if (rta.Exito)
      {
        return Request.CreateResponse(System.Net.HttpStatusCode.OK, puertos);
      }

      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, "Exitoso Login" + rta.Msg);
      }
   
    }
    /// <summary>
    /// Returns the whole RespuestaCaratula on success and only its Msg text on failure, both with
    /// status 200.
    /// </summary>
    [ResponseType(typeof(RespuestaCaratula))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getCaratula([FromBody()] ParamConsultaDespachoOficializado model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      try
      {
        KitMaria kit = new KitMaria();

        RespuestaCaratula rta = kit.getCaratula(model.despacho, model.aduana, model.cuitDespachante);
        if (rta.Exito)
        {
          return Request.CreateResponse(HttpStatusCode.OK, rta);
        }

        else
        {
          return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);
        }
           
      }
      catch(Exception ex)
      {
        // A bare throw rethrows the same exception with its original stack trace, which leaves the
        // error handling to the Web API pipeline.
        throw;
      }

    }
    /// <summary>
    /// Passes FechaDesde, FechaHasta, cuitDespachante, aduana and cuitImpoExpo to the kit in that
    /// order. As with getCaratula, a failure yields rta.Msg with status 200.
    /// </summary>
    [ResponseType(typeof(RespuestaDespachosOficializados))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getDeclaracionesOficializadas([FromBody()] ParamconsultaDeclaracionesOficializadas model)
    {
      KitMaria kit = new KitMaria();

      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      RespuestaDespachosOficializados rta = kit.getDeclaracionesOficializadas(model.FechaDesde, model.FechaHasta, model.cuitDespachante, model.aduana, model.cuitImpoExpo);

      if (rta.Exito)
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }

      else
      {

        return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);

      }

    }
    /// <summary>
    /// The parameter has no [FromBody] attribute, but Web API binds complex types from the body by
    /// default, so this action reads the same JSON shape as getCaratula.
    /// </summary>
    [ResponseType(typeof(RespuestaDespachoOficializado))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getDeclaracionOficializada(ParamConsultaDespachoOficializado model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      KitMaria kit = new KitMaria();

      RespuestaDespachoOficializado rta = kit.getDeclaracionOficializada(model.despacho, model.aduana, model.cuitDespachante);

     // The response object is returned with 200 whatever its Exito value.
     return Request.CreateResponse(HttpStatusCode.OK, rta);


    }

    [ResponseType(typeof(List<AvisodeCargaHistorico>))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getAvisosdeCargaHistorico([FromBody()] ParamGetHistoricoRatificacionDespacho_ model)
    {
      KitMaria kit = new KitMaria();

      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
   
     
      // A null list counts as no data and gets a plain message at the default 200 status. A
      // non-null empty list is returned as an empty JSON array.
      List<AvisodeCargaHistorico> lstHistorico  = AvisoDeCargaDA.ObtenerHistoricodeAvisos(model.CuitDespachante, model.Despacho);
      if (lstHistorico == null)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin registros historicos"));
        return Request.CreateResponse("Sin datos de registros historicos");
      }
      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, lstHistorico);
      }


    }
    [ResponseType(typeof(List<AvisosdeCargaActivos>))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getAvisosdeCargaActivos([FromBody()] ParamConsultaAvisosdeCargaActivos model)
    {
      KitMaria kit = new KitMaria();
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      // The same null rule as the history action applies: only a null list becomes the 'Sin datos'
      // message.
      List<AvisosdeCargaActivos> lstAvisosActivos = AvisoDeCargaDA.ObtenerAvisosdeCargaActivos(model.cuitDespachante);
      if (lstAvisosActivos == null)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin registros Activos"));
        return Request.CreateResponse("Sin datos de registros Activos");
      }
      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, lstAvisosActivos);
      }
    }

    [ResponseType(typeof(List<NotificacionesCierreIngresoDepositoPendiente>))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getNotificacionCierreIngresoDepositoTodas()
    {
      KitMaria kit = new KitMaria();

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "INI getNotificacionCierreIngresoDepositoTodas:"));

      
      // Takes no input and lists every stored notification. Only a null result turns into the 'Sin
      // Notificaciones' text, and both branches use the default 200 status.
      List<NotificacionesCierreIngresoDepositoTodas> lstNotificaciones = ConsultaManifiestoDA.ObtenerNotificacionesCierreIngresoDepositoTodas();
      if (lstNotificaciones != null)
      {
        return Request.CreateResponse(lstNotificaciones);
      }
      else
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin Notificaciones"));
        return Request.CreateResponse("Sin Notificaciones a Procesar");
      }

    }


    /// <summary>
    /// Batch action that sends a load notice for each pending row whose due date is near, then
    /// records the outcome of each send.
    /// </summary>
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage ProcesarAvisosAVencer([FromBody()]ParamConsultaDespachoOficializado model)
    {
      KitMaria kit = new KitMaria();

      if (model == null || (model.despacho != "Todos"))
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "INI ProcesarAvisosAVencer:"));
      // Database access is probed before any remote call, so a failing connection stops the batch
      // with 500 before any notice is sent or recorded.
      bool accesoBD = AvisoDeCargaDA.ObtenerVersion();
      if (accesoBD == false)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "Acceso a Base de Datos Incorrecto"));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Acceso a Base de Datos Incorrecto o no Accesible");
      }

      List<AvisodeCargaPendiente> lstAvisosProximosAVencer = AvisoDeCargaDA.ObtenerAvisosProximosAVencer();
      if (lstAvisosProximosAVencer == null)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin Avisos a Procesar"));
        return Request.CreateResponse("Sin Avisos a Procesar");
      }
      else
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Cantidad de Avisos a Procesar " + lstAvisosProximosAVencer.Count.ToString()));
        foreach (AvisodeCargaPendiente item in lstAvisosProximosAVencer)
        {
          // Each row is checked against the remote state first, because the send below needs the
          // ConsultaAvisoDatos that this query returns.
          RespuestaConsultaAviso respuestaConsultaAviso = kit.avisoDeCargaConsulta(item.despacho, item.Aduana);

          // A CodError of 'ERROR' skips the row without logging. This test comes before the next
          // branch, which dereferences ConsultaAvisoDatos.
          if (respuestaConsultaAviso.CodError == "ERROR")
          {
            continue;
          }

          // For an aduana other than '777', a remote EstadoOperacion of 'CANC' marks the row as
          // cancelled. Today's date is stored in eight-digit yyyyMMdd form and no notice is sent.
          // The else-if chain then ends this iteration without an explicit continue.
          if ((item.Aduana != "777") && (respuestaConsultaAviso.ConsultaAvisoDatos.EstadoOperacion == "CANC"))
          {
            string fechaRes = DateTime.Now.ToString("yyyyMMdd");
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Despacho Cancelado. " + item.despacho + " No se enviara Aviso de Carga."));
            AvisoDeCargaDA.ActualizarFechaCancelacionAvisoDespacho(item.despacho, fechaRes);
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Continuar con Proximo"));
          }
          else if (respuestaConsultaAviso.Exito == false)
          {
            // A failed query whose CodError is not 'ERROR' is logged with its code and message,
            // and the row is skipped.
            MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "respuestaConsultaAviso.Exito == False  Error  :" + respuestaConsultaAviso.CodError + "  Mensaje:1 " + respuestaConsultaAviso.Msg));
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Continuar con Proximo"));
            continue;
          }
          else
          {
            var consultaAvisoDatos = respuestaConsultaAviso.ConsultaAvisoDatos;


            // The notice time is FechaVtoAprox, but never earlier than 130 minutes from now. With
            // now at 09:00, a due time of 10:00 becomes 11:10, while a due time of 12:00 stays
            // 12:00.
            DateTime tempFechaAviso = item.FechaVtoAprox;
            if (tempFechaAviso < DateTime.Now.AddMinutes(130))
            {
              tempFechaAviso = DateTime.Now.AddMinutes(130);
            }

            // Copies the row into the outgoing notice. The adjusted time is split into a
            // dd/MM/yyyy date string and a 24-hour HH:mm time string; the address and contact
            // fields pass through unchanged.
            AvisoDatos avisoDatos = new AvisoDatos()
            {
              Aduana = item.Aduana,
              CuitDespachante = item.CuitDespachante,
              Despacho = item.despacho,
              FechaAviso = tempFechaAviso.Date.ToString("dd/MM/yyyy"),
              HoraAviso = tempFechaAviso.ToString("HH:mm"),

              Calle = item.Calle,
              NroPuerta = item.NroPuerta,
              Localidad = item.Localidad,
              Observacion = item.Observacion,
              Telefono = item.Telefono
            };

            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "avisoDeCargaEnviar:" + avisoDatos.Despacho));
            // The serialized notice is logged before sending, so the exact payload is in the log
            // even if the send throws.
            var aviso = JsonConvert.SerializeObject(avisoDatos);
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "avisoDatos:" + aviso));



            RespuestaAvisoDeCarga respuestaAvisoDeCarga;
            // A thrown send is logged and the loop moves to the next row, so one failing notice
            // does not abort the batch.
            try
            {
              respuestaAvisoDeCarga = kit.avisoDeCargaEnviar(consultaAvisoDatos, avisoDatos);
            }

            catch (Exception ex)
            {
              MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, " kitMaria.avisoDeCargaEnviar (TryCatch)  Error :  " + ex.Message));
              MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Continuar con Proximo"));
              continue;

            }

            // A rejected send is recorded through InsertarAvisoDeCargaNoExitoso with the rejection
            // message, the origin tag 'Automatico' and the declaration fetched just before. Any
            // exception from that fetch or insert is only logged, and the loop continues.
            if (respuestaAvisoDeCarga.Exito == false)
            {
              MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "AvisoDeCargaEnviar.Exito == False   Error Nro:" + respuestaAvisoDeCarga.CodError + "Mensaje:1 " + respuestaAvisoDeCarga.Msg));
              try
              {
                MyLog.getLog().Info("Consultar Datos de Aviso de carga No exitoso  ");
                RespuestaDespachoOficializado despacho_ = kit.getDeclaracionOficializada(item.despacho, item.Aduana, item.CuitDespachante);
                var json_ = JsonConvert.SerializeObject(despacho_);
                MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, json_));
                AvisoDeCargaDA.InsertarAvisoDeCargaNoExitoso(avisoDatos, despacho_, respuestaAvisoDeCarga.Msg, "Automatico");
              }
              catch (Exception ex)
              {
                MyLog.getLog().Error("getDeclaracionOficializada  Error: " + ex.Message);


              }

              MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Continuar con Proximo"));

            }
            else
            {

              // A successful send stores the notice together with the IdentificadorAVC returned by
              // the remote service.
              MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "avisoDeCargaEnviar.Exito == True   IdentificadorAVC Nro:" + respuestaAvisoDeCarga.IdentificadorAVC));
              AvisoDeCargaDA.InsertarAvisoDeCarga(avisoDatos, respuestaAvisoDeCarga.IdentificadorAVC);
            }
          }

        }
      }
     
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "FIN ProcesarAvisosAVencer:"));
      return Request.CreateResponse(HttpStatusCode.OK, "Todo OK");

    }
    [ResponseType(typeof(RespuestaConsultaManifiestos))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getConsultaManifiesto([FromBody()] ParamgetConsultaManifiesto model)
    {
      KitMaria kit = new KitMaria();
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros Consultados: Puerto:" + model.puerto + " DocumentoTransporte:" + model.documentoTransporte +" Aduana:"+ model.aduana));

      // On success the full response is persisted through ConsultaManifiestoDA.InsertarRespuesta
      // before it is returned. A failure is logged and answered with rta.Msg at status 200.
      RespuestaConsultaManifiestos rta = kit.getConsultaManifiesto(model.puerto, model.documentoTransporte, model.aduana);

      if (rta.Exito)
      {
        ConsultaManifiestoDA.InsertarRespuesta(rta);

        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Cantidad de Manifiestos Encontrados: " + rta.consultaManifiesto.Count.ToString()));

        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }
      else
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "Error generando consulta: " + rta.Msg));

        return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);
      }
    }

    [ResponseType(typeof(bool))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage DelNotificacionCierreIngresoDeposito([FromBody()] ParamDelNoficacionCierreIngresoDeposito model)
    {
      KitMaria kit = new KitMaria();
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "DelNotificacionCierreIngresoDeposito // Parametros : generadorid" + model.generadorid.ToString()));

      string errorMessage = string.Empty;
      // The data class reports the outcome through its return value and fills errorMessage, which
      // is appended to the 500 body. Success returns a fixed confirmation text.
      bool rta = ConsultaManifiestoDA.EliminarNotificacionCierreIngresoDeposito(model.generadorid, out errorMessage);

      if (rta)
      {

        return Request.CreateResponse(HttpStatusCode.OK, "Eliminacion de Notificacion Correcta");
      }
      else
      {

        return Request.CreateResponse(HttpStatusCode.InternalServerError, "No se pudo Eliminar la Notificacion correctamente " + " Err:" + errorMessage);
      }
    }

    [ResponseType(typeof(RespuestaConsultaManifiestos))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage setNotificacionCierreIngresoDeposito([FromBody()] ParamSetNoficacionCierreIngresoDeposito model)
    {
      KitMaria kit = new KitMaria();
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "setNotificacionCierreIngresoDeposito // Parametros Consultados: Puerto:" + model.puerto + " DocumentoTransporte:" + model.documentoTransporte + " Aduana:" + model.aduana));

      // The transport document is looked up remotely before anything is stored, so a notification
      // row is saved only for a manifest the query returns.
      RespuestaConsultaManifiestos rta = kit.getConsultaManifiesto(model.puerto, model.documentoTransporte, model.aduana);

      if (rta.Exito == true)
      {
        // An empty manifest list is answered with 200 and a not-found text rather than with an
        // error status.
        if (rta.consultaManifiesto.Count == 0)
        {
          MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Documento de Transporte no disponible." + model.documentoTransporte));
          return Request.CreateResponse(HttpStatusCode.OK, "Documento de Transporte no encontrado o no disponible");
        }
        else
        {
          MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Documento de Transporte con Datos.  Cantidad de Manifiestos:" + rta.consultaManifiesto.Count.ToString()));

          foreach (ConsultaManifiesto manif in rta.consultaManifiesto)
          {

            // Only the first manifest whose Manifiesto equals the requested one is acted on,
            // because every branch inside returns.
            if (manif.Manifiesto == model.manifiesto)
            {
              // Any value other than 'S' counts as still open and gets a notification row with the
              // caller's email and dispatcher. When the value is 'S', the current flag is echoed
              // back with 200 and nothing is stored.
              if (manif.CierreIngresoDeposito != "S")
              {
                string errorMessage = string.Empty;
                bool insertada = ConsultaManifiestoDA.InsertarNotificacionCierreIngresoDeposito(manif, model.email, model.cuitDespachante, out errorMessage);

                if (insertada)
                {

                  return Request.CreateResponse(HttpStatusCode.OK, "Ingreso de Notificacion Correcta");
                }
                else
                {

                  return Request.CreateResponse(HttpStatusCode.InternalServerError, "No se ingreso la Notificacion correctamente " + " Err:" + errorMessage);
                }
              }
              else
              {
                return Request.CreateResponse(HttpStatusCode.OK, "Manifiesto " + model.manifiesto + " CierreIngreso:" + manif.CierreIngresoDeposito);
              }

            }

          }
      
        }
      }
      else
      {
        // An unsuccessful query is logged and answered with 200 and a fixed error text; rta.Msg is
        // not included.
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "Error ingresando la notificacion: "));

        return Request.CreateResponse(HttpStatusCode.OK, "Error ingresando la notificacion ");
      }

      // This point is reached only when the query succeeded with manifests but none matched the
      // requested number.
      MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "Error ingresando la notificacion Manifiesto No Encontrado"));
      return Request.CreateResponse(HttpStatusCode.OK, "Error ingresando la notificacion Manifiesto No Encontrado");
    }


    /// <summary>
    /// Metodo llamado por la tarea Programada para procesar las notificaciones de Cierre de Ingreso a Deposito 
    /// </summary>
    [ResponseType(typeof(RespuestaConsultaManifiestos))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage ProcesarNotificacionesCierreIngresoDeposito([FromBody()]ParamConsultaDespachoOficializado model)
    {
      KitMaria kit = new KitMaria();

      if (model == null || (model.despacho != "Todos"))
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "INI ProcesarNotificacionesCierreIngresoDeposito:"));
      bool accesoBD = AvisoDeCargaDA.ObtenerVersion();
      if (accesoBD == false)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "Acceso a Base de Datos Incorrecto"));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Acceso a Base de Datos Incorrecto o no Accesible");
      }

      // Only pending notifications are loaded. A null list ends the run with a 200 message.
      List<NotificacionesCierreIngresoDepositoPendiente> lstNotificacionesCID = ConsultaManifiestoDA.ObtenerNotificacionesCierreIngresoDepositoPendientes();
      if (lstNotificacionesCID == null)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin Notificaciones a Procesar"));
        return Request.CreateResponse("Sin Notificaciones a Procesar");
      }
      else
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Cantidad de Notificaciones a Procesar " + lstNotificacionesCID.Count.ToString()));

        RespuestaConsultaManifiestos rta;

        foreach (NotificacionesCierreIngresoDepositoPendiente item in lstNotificacionesCID)
        {
          // Each pending row triggers its own remote query, and rta is reassigned for every row.
          // The branch below depends only on the manifest count.
          rta = kit.getConsultaManifiesto(item.Puerto, item.DocumentoTransporte, item.Aduana);

          if (rta.consultaManifiesto.Count == 0)
          {
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Documento de Transporte Sin Datos. " + item.DocumentoTransporte));
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Continuar con Proxima Notificacion"));
          }
          else
          {
            MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Documento de Transporte con Datos.  Cantidad de Manifiestos:" + rta.consultaManifiesto.Count.ToString()));

            foreach (ConsultaManifiesto manif in rta.consultaManifiesto)
            {
             
              // Every manifest that matches the row's Manifiesto is handled, unlike
              // setNotificacionCierreIngresoDeposito, which stops at the first match.
              if (manif.Manifiesto == item.Manifiesto)
              {
                // When the remote flag reads 'S', the closing date is stored first and then the
                // email goes to the recipient saved with the notification. A manifest that is
                // still open is only logged.
                if (manif.CierreIngresoDeposito == "S")
                {
                  ConsultaManifiestoDA.ActualizarFechaCierreIngresoDeposito(manif.DocumentoTransporte, manif.Aduana, manif.Manifiesto, DateTime.Now);
                  HerramientasEmailController.EmailController.EnviarCorreoNotificacion(item.EmailDestinatario, "Notificacion de Documentos de Transporte (Manifiesto: " + manif.Manifiesto + ")", manif.DocumentoTransporte, manif.Aduana, manif.Manifiesto);
                }

                MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Manifiesto:" + manif.Manifiesto + "  CierreIngresoDeposito:" + manif.CierreIngresoDeposito));

              }

            }

          }
        }
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "FIN ProcesarNotificacionesCierreIngresoDeposito:"));
      return Request.CreateResponse(HttpStatusCode.OK, "Todo OK");

    }


    [ResponseType(typeof(RespuestaConsultaBultos))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getConsultaDeBultos([FromBody()] ParamgetConsultaDeBultos model)
    {
      KitMaria kit = new KitMaria();


      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      // KitMaria.Version is called statically, and its result is only written to the log.
      String versionKit = KitMaria.Version();
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Version KitMaria:" + versionKit));

      // The kit takes manifiesto, puerto, documentoTransporte and aduana in that order. On success
      // the response is stored under the same four keys before it is returned.
      RespuestaConsultaBultos rta = kit.getConsultaDeBultos(model.manifiesto , model.puerto , model.documentoTransporte, model.aduana);

      if (rta.Exito)
      {
        ConsultaBultosDA.InsertarRespuesta(model.manifiesto, model.puerto, model.documentoTransporte, model.aduana, rta);
        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }
      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);

      }

    }

    /// <summary>
    /// Manual counterpart of the batch send: the caller supplies the date and time strings
    /// directly, with no 130-minute adjustment.
    /// </summary>
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage avisoDeCargaEnviar(ParamAvisoDeCargaEnviar model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "avisoDeCargaEnviar:" + model.despacho));

      // The incoming model is logged at error level before any processing, so every call leaves
      // its payload in the log.
      string aviso = JsonConvert.SerializeObject(model);
      MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "model:" + aviso));


      AvisoDatos avisoDatos = new AvisoDatos()
      {
        Aduana = model.Aduana,
        CuitDespachante = model.CuitDespachante,
        Despacho = model.despacho,
        FechaAviso = model.FechaAviso,
        HoraAviso = model.HoraAviso,

        Calle = model.Calle,
        NroPuerta = model.NroPuerta,
        Localidad = model.Localidad,
        Observacion = model.Observacion,
        Telefono = model.Telefono
      };
      KitMaria kit = new KitMaria();
      String versionKit = KitMaria.Version();
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Version KitMaria:" + versionKit));


      // The remote query runs before the login below, and its result is examined only after that
      // login.
      RespuestaConsultaAviso respuestaConsultaAviso = kit.avisoDeCargaConsulta(model.despacho, model.Aduana);

      //pregunto si la aduana es diferente de la 777

      if (model.Aduana != "777")
      {
        //realizo la consulta a maria con los datos  de la aduana
        var bodyAduana = model.Aduana;
        var bodyCuit = model.CuitDespachante;
        var headerCuit = ConfigurationManager.AppSettings["CuitConexion"];
        var headerPass = ConfigurationManager.AppSettings["PassWordConexion"];
        // For an aduana other than '777', a delegated login uses the CuitConexion and
        // PassWordConexion appSettings together with the caller's dispatcher and aduana. Its
        // outcome is logged but does not stop the action.
        RespuestaKitSock LogInRta = kit.loginMaria(headerCuit, headerPass, bodyCuit, bodyAduana);
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "respuestaKitSock:  Estado:" + LogInRta.Estado.ToString() + "  // Msg: " + LogInRta.Msg));
      }

      // A failed query returns 500 with its Msg before the database probe, so nothing is recorded
      // for it.
      if (respuestaConsultaAviso.Exito == false)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "respuestaConsultaAviso.Exito == False  Error Nro:" + respuestaConsultaAviso.CodError + "Mensaje: " + respuestaConsultaAviso.Msg));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, respuestaConsultaAviso.Msg);
      }

      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "respuestaConsultaAviso.Exito == False  Error Nro:" + respuestaConsultaAviso.CodError + "Mensaje:1 " + respuestaConsultaAviso.Msg));


      // Database access is checked only after the remote query succeeded, right before the send
      // whose result is stored.
      bool accesoBD = AvisoDeCargaDA.ObtenerVersion();
      if (accesoBD == false)
      {
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Acceso a Base de Datos Incorrecto o no Accesible");

      }

      var consultaAvisoDatos = respuestaConsultaAviso.ConsultaAvisoDatos;

      // Unlike the batch, this action does not catch an exception thrown by the send.
      RespuestaAvisoDeCarga respuestaAvisoDeCarga = kit.avisoDeCargaEnviar(consultaAvisoDatos, avisoDatos);

      // A rejected send is recorded with the origin tag 'Manual' together with the declaration
      // fetched for it. Errors while fetching or storing are only logged, and the caller still
      // gets 500 with the rejection message.
      if (respuestaAvisoDeCarga.Exito == false)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "avisoDeCargaEnviar.Exito == False   Error Nro:" + respuestaAvisoDeCarga.CodError + "Mensaje:1 " + respuestaAvisoDeCarga.Msg));

        var json = JsonConvert.SerializeObject(avisoDatos);
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, json));
        try
        {
          RespuestaDespachoOficializado despacho  = kit.getDeclaracionOficializada(model.despacho, model.Aduana, model.CuitDespachante);
          AvisoDeCargaDA.InsertarAvisoDeCargaNoExitoso(avisoDatos, despacho, respuestaAvisoDeCarga.Msg, "Manual");

        }
        catch (Exception ex)
        {
          MyLog.getLog().Error("getDeclaracionOficializada  Error:" + ex.Message);
        }

        return Request.CreateResponse(HttpStatusCode.InternalServerError, respuestaAvisoDeCarga.Msg);
      }

      MyLog.getLog().Info("rta.Exito==true  rta.IdentificadorAVC=" + respuestaAvisoDeCarga.IdentificadorAVC);

      // On success the notice is stored, and the caller receives only the IdentificadorAVC.
      AvisoDeCargaDA.InsertarAvisoDeCarga(avisoDatos, respuestaAvisoDeCarga.IdentificadorAVC);

      return Request.CreateResponse(HttpStatusCode.OK, respuestaAvisoDeCarga.IdentificadorAVC);
    }

    [ResponseType(typeof(RespuestaConsultaAviso))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage avisoDeCargaConsulta(ParamConsultaDespachoOficializado model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      KitMaria kit = new KitMaria();

      // Returns the query response with 200 whatever its Exito value.
      RespuestaConsultaAviso rta = kit.avisoDeCargaConsulta(model.despacho, model.aduana);

      return Request.CreateResponse(HttpStatusCode.OK, rta);
    }


    [ResponseType(typeof(AutoLoginV2ApiResponse<string>))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage AutoLoginKitDelegado(ParamAutoLoginV2 model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      AutoLoginV2Api api = new AutoLoginV2Api();
      var expuestoCuitLogin = model.CuitLogin;
      var expuestoCuitConsultor = model.CuitDespa;
      // Passes CuitDespa first and CuitLogin second, with the caller's password, a null argument
      // and the literal 'External'. A non-null WrappedException is the failure signal.
      var rta = api.KitDelegado(expuestoCuitConsultor, expuestoCuitLogin, model.Pass, null, "External", model.Servicio);
     
      if (rta.WrappedException != null)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "AutoLoginKitDelegado == False   Rta Msg:" + rta.WrappedException.Message));
        // The logged object carries the identifiers, role and service but leaves out Pass and
        // TokenLogin.
        string aviso = JsonConvert.SerializeObject(new { model.CuitDespa, model.CuitLogin, model.UserId, model.Rol, model.Servicio });
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        // The body concatenates the response object itself, so its text depends on that type's
        // ToString.
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Rta MSG:" + rta);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, rta);

    }


    [ResponseType(typeof(AutoLoginV2ApiResponse<string>))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage AutoLoginKitMariaRegistro(ParamAutoLoginV2 model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      AutoLoginV2Api api = new AutoLoginV2Api();

      AutoLoginV2ApiResponse<string> myrta = api.KitMariaRegistro(model.CuitDespa, model.CuitLogin, model.UserId, model.Pass, model.TokenLogin, model.Rol, model.Servicio);
  

      if (myrta.WrappedException != null)
      {

        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "KitMariaRegistro == False   Rta Msg:" + myrta.WrappedException.Message));
        // The status is chosen by a text search. If the exception's ToString contains '500'
        // anywhere, the answer is 500; otherwise it is 400. A message containing 'status 500' maps
        // to InternalServerError, and one containing only '401' maps to BadRequest.
        var respuesta = (myrta.WrappedException.ToString().Contains("500") ? HttpStatusCode.InternalServerError : HttpStatusCode.BadRequest);
        string aviso = JsonConvert.SerializeObject(new { model.CuitDespa, model.CuitLogin, model.UserId, model.Rol, model.Servicio });
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(respuesta, "Rta MSG:" + myrta.ExceptionBodyText);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, myrta);
    }

    /// <summary>
    /// Derives the client number from the Authorization header. The parameter is split on ':' and
    /// the first piece is used as the token, so 'abc:def' yields the token 'abc', and a parameter
    /// without ':' is used whole. Without an Authorization header the method returns '-', which is
    /// neither null nor empty.
    /// </summary>
    private string ObtenerNroClientePrivenex(HttpRequestMessage rs)
    {
      string Nro = string.Empty;

      //si me llega un null error
      if (rs.Headers.Authorization == null)
      {
        return "-";

      }

      var parametro = rs.Headers.Authorization.Parameter;
      string[] words = parametro.Split(':');
      var token = words[0];

      Nro = TokenManager.GetNroClientePrivenex(token);

      return Nro;
    }


    [ResponseType(typeof(AutoLoginV2ApiResponse<Dictionary<string, string>>))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage AutoLoginGetOperadoresComboKit(ParamAutoLoginV2 model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      // Only a null or empty client number stops the call; the '-' returned for a missing header
      // passes this check.
      string idCliente = ObtenerNroClientePrivenex(Request);

      if (string.IsNullOrEmpty(idCliente))
      {
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Campo idClientePrivenex: IsNullOrEmpty");
      }

      AutoLoginV2Api api = new AutoLoginV2Api();

      AutoLoginV2ApiResponse<Dictionary<string, string>> myrta;
      try
      {
        // An exception thrown by the library call becomes 500 with its message. A returned
        // response that carries a WrappedException becomes 400 with ExceptionBodyText.
        myrta = api.GetOperadoresComboKit(model.CuitLogin, model.Pass, model.TokenLogin, model.UserId, model.Servicio);
      }
      catch (Exception ex)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, ex.Message));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);

      }

      if (myrta.WrappedException != null)
      {

        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "GetOperadoresComboKit == False   Rta Msg:" + myrta.WrappedException.Message));
        string aviso = JsonConvert.SerializeObject(new { model.CuitDespa, model.CuitLogin, model.UserId, model.Rol, model.Servicio });
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(HttpStatusCode.BadRequest, "Operadores.ExceptionBodyText: " + myrta.ExceptionBodyText);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, myrta);
    }


    [ResponseType(typeof(RespuestaKitSock))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage loginMariaDelegado(ParamLoginMariaDelegado model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }

      KitMaria kit = new KitMaria();

      String versionKit = KitMaria.Version();
      MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Version KitMaria:" + versionKit));

      
      var headerCuit = ConfigurationManager.AppSettings["CuitConexion"];
      var headerPass = ConfigurationManager.AppSettings["PassWordConexion"];

      // Logs in with the CuitConexion and PassWordConexion appSettings for the caller's dispatcher
      // and aduana. An Estado of false yields 500 with the message and logs the full model;
      // otherwise the RespuestaKitSock is returned with 200.
      RespuestaKitSock LogInRta = kit.loginMaria(headerCuit, headerPass, model.cuitDespa, model.aduana);

   
      if (!LogInRta.Estado)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "loginMariaDelegado.Estado == False   Rta Msg:" + LogInRta.Msg));
        string aviso = JsonConvert.SerializeObject(model);
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Rta MSG:" + LogInRta.Msg);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, LogInRta);
    }


    [ResponseType(typeof(AutoLoginV2ApiResponse<string>))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage KitMariaRegistro(ParamAutologinKitRegistro model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      var headerCuit = ConfigurationManager.AppSettings["CuitConexion"];
      var headerPass = ConfigurationManager.AppSettings["PassWordConexion"];
      AutoLoginV2Api api = new AutoLoginV2Api();
      // Unlike AutoLoginKitMariaRegistro, the login CUIT and password here come from appSettings
      // and the token argument is null. Only cuitDespa, UserId, Rol and Servicio come from the
      // caller.
      AutoLoginV2ApiResponse<string> myrta = api.KitMariaRegistro(model.cuitDespa, headerCuit, model.UserId, headerPass, null, model.Rol ,model.Servicio);

      if (myrta.WrappedException != null)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "KitMariaRegistro //  Rta Msg:" + myrta.ExceptionBodyText));
        string aviso = JsonConvert.SerializeObject(model);
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Rta MSG:" + myrta);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, myrta);
    }




    [ResponseType(typeof(AutoLoginV2ApiResponse<string>))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage KitDelegado(ParamAutologinKitDelegado model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      var headerCuit = ConfigurationManager.AppSettings["CuitConexion"];
      var headerPass = ConfigurationManager.AppSettings["PassWordConexion"];
      AutoLoginV2Api api = new AutoLoginV2Api();
      // Delegated variant that uses the same appSettings credentials. On failure the log gets
      // ExceptionBodyText, while the 500 body concatenates the whole response object.
      AutoLoginV2ApiResponse<string> myrta = api.KitDelegado(model.cuitDespa, headerCuit, headerPass, null, "External", model.Servicio );

      if (myrta.WrappedException != null)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "KitDelegado // Rta Msg:" + myrta.ExceptionBodyText));
        string aviso = JsonConvert.SerializeObject(model);
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, "Rta MSG:" + myrta);
      }
      else
        return Request.CreateResponse(HttpStatusCode.OK, myrta);
    }


    [ResponseType(typeof(RespuestaSubCuenta))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage getSubCuentasMaria(ParamSubCuentaDatos model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
      }
      KitMaria kit = new KitMaria();
      SubCuentaDatos subCuentaDatos = new SubCuentaDatos
      {
        AduanaRegistro = model.AduanaRegistro,
        CuitDespachante = model.CuitDespachante,
        CuitImportador = model.CuitImportador,
        DepConSaldoPendiente = model.DepConSaldoPendiente,
        FechaDesde = model.FechaDesde,
        FechaHasta = model.FechaHasta,
        TipoSubcuenta = model.TipoSubCuenta,

      };

      // rta starts as an empty instance, so if the kit call throws and the exception is only
      // logged, the Exito check below still has an object to read.
      RespuestaSubCuenta rta = new RespuestaSubCuenta();
      try
      {
        rta = kit.getSubCuentasMaria(model.AduanaConexion, subCuentaDatos);
      }
      catch (Exception ex)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "getSubCuentasMaria Error: " + ex.Message), ex);
      }
      

      // A failure returns 500 with CodError and Msg joined without a separator, and logs the
      // subaccount request serialized as JSON.
      if (rta.Exito == false)
      {
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, "avisoDeCargaEnviar.Exito == False   Error Nro:" + rta.CodError + "Mensaje:1 " + rta.Msg));
        string aviso = JsonConvert.SerializeObject(subCuentaDatos);
        MyLog.getLog().Error(LUtils.CampoMensajeLog(Request, aviso));
        return Request.CreateResponse(HttpStatusCode.InternalServerError, rta.CodError + rta.Msg);
      }

      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }
    }

    [ResponseType(typeof(RespuestaConsultaGarantias))]
    [CustomAuthenticationFilter()]
    [HttpPost()]
    public HttpResponseMessage getBusquedaGarantias(ParamgetBusquedaGarantias model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
       
      }
      KitMaria kit = new KitMaria();

      // Copies six model fields into BusquedaGarantias, renaming cuitDespachante to CuitDespa. A
      // failure returns rta.Msg with status 200.
      BusquedaGarantias valoresExpuestos = new BusquedaGarantias();

      valoresExpuestos.Aduana = model.aduana;
      valoresExpuestos.FechaDesde = model.FechaDesde;
      valoresExpuestos.FechaHasta = model.FechaHasta;
      valoresExpuestos.Disponibilidad = model.Disponibilidad;

      valoresExpuestos.CuitDespa = model.cuitDespachante;
      valoresExpuestos.CuitImpoExpo = model.cuitImpoExpo;

      RespuestaConsultaGarantias rta = kit.getConsultaGarantias(valoresExpuestos);

      if (rta.Exito)
      {

        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }
      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);
      }
      
    }



    #region Avisos Realizados
    /// <summary>
    /// Builds the daily key from the first two characters of today's DayOfWeek enum name in server
    /// local time. A Monday gives 'Mo' and a Thursday 'Th', and the key changes at local midnight.
    /// </summary>
    private string ObtenerClaveDia()
    {
      var clave = System.DateTime.Today.DayOfWeek.ToString().Substring(0, 2);
      return clave;
    }
    /// <summary>
    /// Converts any value to text and HTML-encodes it, so characters such as &lt; and &amp; in
    /// stored fields show as text in the table. Convert.ToString turns a null object into an empty
    /// string.
    /// </summary>
    private static string CodificarHtml(object valor)
    {
      return WebUtility.HtmlEncode(Convert.ToString(valor));
    }
    [ResponseType(typeof(List<AvisodeCargaHistorico>))]
    [HttpGet()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getUltimosAvisosRealizados([FromUri] string clave)
    {
      // Besides the authentication filter, the query string must carry the exact, case-sensitive
      // day key. Any other value, including yesterday's key after midnight, gets 400.
      if (String.IsNullOrEmpty(clave) || clave != ObtenerClaveDia())
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, "Parametros No Validos");
      }

      // A null result returns plain text at status 200 instead of an HTML table.
      List<AvisodeCargaHistorico> lstAvisosRealizados = AvisoDeCargaDA.ObtenerAvisosRecientes();
      if (lstAvisosRealizados == null)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Sin registros "));
        return Request.CreateResponse("Sin datos de registros ");
      }

      // The HTML is built by concatenation: a header row of twelve column titles, then one row per
      // record with twelve cells in the same order. Headers and cells have to stay aligned when a
      // column is added or removed.
      string tabla = "<table>";
      tabla = tabla + "<thead>";
      tabla = tabla + "<tr>";
      tabla = tabla + "<th>Cuit Despachante</th>";
      tabla = tabla + "<th>Despacho</th>";
      tabla = tabla + "<th>Fecha Aviso</th>";
      tabla = tabla + "<th>Hora Aviso</th>";
      tabla = tabla + "<th>Calle</th>";
      tabla = tabla + "<th>Nro Puerta</th>";

      tabla = tabla + "<th>Localidad</th>";
      tabla = tabla + "<th>Observacion</th>";
      tabla = tabla + "<th>Telefono</th>";
      tabla = tabla + "<th>Codigo Rta</th>";
      tabla = tabla + "<th>Estado</th>";
      tabla = tabla + "<th>Fecha Consulta Cancelacion</th>";

      tabla = tabla + "</tr>";
      tabla = tabla + "</thead>";
      tabla = tabla + "<tbody>";

      foreach (AvisodeCargaHistorico item in lstAvisosRealizados)
      {
        tabla = tabla + "<tr>";
        // Every cell value goes through CodificarHtml, so fields that are not strings appear in
        // their default ToString form.
        tabla = tabla + "<td>" + CodificarHtml(item.CuitDespachante) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.despacho) + "</td>";
        tabla = tabla + string.Format("<td>{0}</td>", CodificarHtml(item.FechaAviso));
        tabla = tabla + "<td>" + CodificarHtml(item.HoraAviso) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.Calle) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.NroPuerta) + "</td>";

        tabla = tabla + "<td>" + CodificarHtml(item.Localidad) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.Observacion) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.Telefono) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.CodigoRta) + "</td>";
        tabla = tabla + "<td>" + CodificarHtml(item.Estado) + "</td>";
        tabla = tabla + String.Format("<td>{0}</td>", CodificarHtml(item.FechaConsultaCancelacion));
        tabla = tabla + "</tr>";
      }
      tabla = tabla + "</tbody>";
      tabla = tabla + "</table>";
      // The response is built by hand instead of with CreateResponse, so the body goes out as raw
      // UTF-8 text/html instead of passing through a formatter.
      var response = new HttpResponseMessage(HttpStatusCode.OK);
      var content = new StringContent(tabla, System.Text.Encoding.UTF8, "text/html");
      response.Content = content;
      return response;
    }
    #endregion

    [ResponseType(typeof(RespuestaCancelacion))]
    [HttpPost()]
    [CustomAuthenticationFilter()]
    public HttpResponseMessage getCancelacionSaldos(ParamConsultaCancelaciones model)
    {
      if (!ModelState.IsValid)
      {
        MyLog.getLog().Info(LUtils.CampoMensajeLog(Request, "Parametros no validos o incompletos"));
        return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
        

      }
      // Maps the four model fields into a ConsultaCancelacion. Failure and success both answer 200
      // and differ only in whether the body is rta.Msg or the whole response.
      ConsultaCancelacion consulta = new ConsultaCancelacion()
      {
        Aduana = model.Aduana,
        Despacho = model.despacho,
        NroItem = model.NroItem,
        NroSubitem = model.NroSubitem
      };

      KitMaria kit = new KitMaria();
      RespuestaCancelacion rta = kit.getCancelacionSaldos(consulta);

      if (rta.Exito == false)
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta.Msg);
      }
      else
      {
        return Request.CreateResponse(HttpStatusCode.OK, rta);
      }
    }
  }
}
