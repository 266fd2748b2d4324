/*
 * Exposes two authenticated POST endpoints that query sub-account deposit data through KitMaria.
 * The batch endpoint first checks database access and loads a list of CUIT queries from
 * AvisoDeCargaDA. It queries each one over a ten-day window and stores every returned deposit that
 * has a number. When an insert yields a nonzero id it emails a notification, records the send
 * time, and then stamps the item's last-query time. The second endpoint forwards caller-supplied
 * criteria as they are and returns the KitMaria response, or a 500 carrying its error code and
 * message.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Privenex.MyMaria.KitSock;
using Privenex.Util.Log;
using Privenex.AvisodeCargaApiNet.Controllers;
using Newtonsoft.Json;
using static Privenex.AvisodeCargaApiNet.Controllers.HerramientasEmailController;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class SubcuentaSIMController : ApiController
    {
        [CustomAuthenticationFilter]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage ProcesarDatosConsultaDepositosSCM(ParamConsultaDespachoOficializado model)
        {
            if (model == null || model.despacho != "Todos")
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Parametros no validos o incompletos"));
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "INI ProcesarDatosConsultaDepositosSCM:"));

            // ObtenerVersion serves as a database reachability check here; false ends the run with
            // a 500 before any item is queried.
            bool status = AvisoDeCargaDA.ObtenerVersion();
            if (status == false)
            {
                MyLog.getLog().Error(LUtils.CampoMensajeLog(this.Request, "Acceso a Base de Datos Incorrecto"));
                return Request.CreateResponse<String>(HttpStatusCode.InternalServerError, "Acceso a Base de Datos Incorrecto o no Accesible");
            }

            var items = AvisoDeCargaDA.ObtenerDatosConsultaDepositosSCM();

            if (items == null)
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Sin Notificaciones a Procesar"));
                return Request.CreateResponse<String>("Sin Notificaciones a Procesar");
            }

            MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Cantidad de Cuits a Consultar Depositos " + (items.Count.ToString())));
            foreach (var item in items)
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Consulta Sub Cuenta de CuitDespachante:" + item.CuitDespachante));
                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "  Consulta Sub Cuenta de CuitImportador:" + item.CuitImportador));

                // Both bounds are day/month/year strings; a run on the 15th of a month queries
                // from the 5th through the 15th.
                var fechaDesde = DateTime.Now.AddDays(-10).ToString("dd/MM/yyyy");
                var fechaHasta = DateTime.Now.ToString("dd/MM/yyyy");

                KitMaria kitMaria = new KitMaria();

                SubCuentaDatos subCuentaDatos = new SubCuentaDatos()
                {
                    AduanaRegistro = item.AduanaRegistro,
                    CuitDespachante = item.CuitDespachante,
                    CuitImportador = item.CuitImportador,
                    DepConSaldoPendiente = item.DepConSaldoPendiente,
                    FechaDesde = fechaDesde,
                    FechaHasta = fechaHasta,
                    TipoSubcuenta = item.TipoSubcuenta
                };

                RespuestaSubCuenta rsp = new RespuestaSubCuenta();

                // A failing query is logged and the loop moves to the next item, skipping the
                // last-query update at the end of the body.
                try
                {
                    rsp = kitMaria.getSubCuentasMaria(item.AduanaConexion, subCuentaDatos);

                }
                catch (Exception ex)
                {
                    MyLog.getLog().Error(LUtils.CampoMensajeLog(this.Request, "Consulta Sub Cuenta de CuitDespachante:" + item.CuitDespachante + " Error: " + ex.Message), ex);
                    continue;
                }

                // Items with no rows also skip to the next item and keep their previous last-query
                // time.
                if (rsp.ListSubCuenta.Count == 0)
                {
                    MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Sub Cuenta Sin Datos. Cuit:" + item.CuitDespachante));
                    MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Continuar con Proxima Consulta Sub Cuenta"));
                    continue;
                }

                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Consulta Sub Cuenta  Cantidad de Registros:" + rsp.ListSubCuenta.Count.ToString()));
                foreach (var Dep in rsp.ListSubCuenta)
                {
                    int idInsert = 0;
                    // Deposits with an empty number are not stored, so idInsert stays 0 and no
                    // email goes out for them.
                    if (Dep.NroDeposito != string.Empty)
                    {
                        AvisoDeCargaDA.InsertarDepositoSubCuenta(out idInsert,Dep, item);
                        // The email and the send-time update both need the nonzero id the insert
                        // returns; a zero id means nothing further happens for this deposit.
                        if (idInsert != 0)
                        {
                            int envioStatus=EmailController.EnviarCorreoNotificacionDepositoSCM(item.DireccionEmail, "Notificacion de Nuevo Deposito Detectado  (Nro.Deposito: " + Dep.NroDeposito + ")", Dep.NroDeposito, idInsert);
                            // Only a status of 1 records the send time; any other status leaves
                            // the stored deposit without one.
                            if (envioStatus==1)
                            {
                                AvisoDeCargaDA.ActualizarFechaEnvioEmailDepositos_SubCuenta(idInsert, DateTime.Now);
                            }
                        }
                    }
                }
                // Reached only when the query succeeded and returned at least one row.
                AvisoDeCargaDA.ActualizarFechaUltimaConsulta_DatosConsultaDepositosSCM(item.Generadorid,DateTime.Now);
            }

            // The answer is OK even when some items failed or returned nothing, since those only
            // show up in the log.
            return Request.CreateResponse(HttpStatusCode.OK, "Todo OK");
        }


        [ResponseType(typeof(RespuestaSubCuenta))]
        [CustomAuthenticationFilter]
        [System.Web.Http.HttpPost]
        public HttpResponseMessage setNotificacionesSubCuentaMaria(ParamSubCuentaDatos model)
        {

            // An invalid body is rejected before KitMaria is contacted.
            if (!ModelState.IsValid)
            {
                MyLog.getLog().Info(LUtils.CampoMensajeLog(this.Request, "Parametros no validos o incompletos"));
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            KitMaria kitMaria = new KitMaria();

            SubCuentaDatos subCuentaDatos = new SubCuentaDatos()
            {
                AduanaRegistro = model.AduanaRegistro,
                CuitDespachante = model.CuitDespachante,
                CuitImportador = model.CuitImportador,
                DepConSaldoPendiente = model.DepConSaldoPendiente,
                FechaDesde = model.FechaDesde,
                FechaHasta = model.FechaHasta,
                TipoSubcuenta = model.TipoSubCuenta
            };

            RespuestaSubCuenta rsp = new RespuestaSubCuenta();

            // The exception is logged but not rethrown. rsp then keeps the instance created above,
            // so its Exito value decides the response.
            try
            {
                rsp = kitMaria.getSubCuentasMaria(model.AduanaConexion, subCuentaDatos);

            }
            catch (Exception ex)
            {
                MyLog.getLog().Error(LUtils.CampoMensajeLog(this.Request, "getSubCuentasMaria Error: " + ex.Message), ex);
            }

            if (!rsp.Exito)
            {
                MyLog.getLog().Error(LUtils.CampoMensajeLog(this.Request, "avisoDeCargaEnviar.Exito == False   Error Nro:" + rsp.CodError + "Mensaje:1 " + rsp.Msg));
                // The request criteria are logged as JSON next to the error so the failing query
                // can be reproduced.
                var jsonSolicitud = JsonConvert.SerializeObject(subCuentaDatos);
                MyLog.getLog().Error(LUtils.CampoMensajeLog(this.Request, jsonSolicitud));
                // The code and message are joined with no separator in the response body.
                return Request.CreateResponse<String>(HttpStatusCode.InternalServerError, rsp.CodError + rsp.Msg);
            }

            return Request.CreateResponse(HttpStatusCode.OK, rsp);
        }
    }
}
