/*
 * Issues and renews the access and refresh token pair for a user, and returns full login data on
 * request. ValidLogin checks credentials through LoginUtils.Login with the fixed
 * Const.NombreProyecto and takes the client number from the first client. It then signs both
 * tokens with TokenManager. ValidRefreshToken accepts a refresh token only when its validated
 * value equals "REFRESH_TK_" plus the user name, which is the string ValidLogin signs into it. It
 * then reissues both tokens with the client number stored in that token. InfoLogin authenticates
 * against a caller-chosen project and returns the whole user object rather than tokens.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;
using Privenex.Util.Log;
using Privenex.Utilidades.General;
using Privenex.AutomatizadorMaria.Logica;
using Privenex.AutomatizadorMaria.Datos;
using Privenex.AutomatizadorMaria.Datos.Modelo;
using Privenex.AutomatizadorMaria.Modelo;
using System.ComponentModel.DataAnnotations;
using Privenex.MyMaria.KitSock;
using Privenex.Utilidades.General.Entidades.Login;
using Newtonsoft.Json;


namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class AccountController : ApiController
    {
        [ResponseType(typeof(List<SetTokens>))]
        [HttpPost]
        public HttpResponseMessage ValidLogin([FromBody] ParamLogin model)
        {
            var solicitud = Request;
            MyLog.getLog().Info("LoginUtils.Login( [UserName]:" + model.UserName + ") [UserAgent]:" + solicitud.Headers.UserAgent);
            //Obtenemos los datos del usuario y las empresas del alum
            Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario infoUsuario = LoginUtils.Login(model.UserName, model.Password, Const.NombreProyecto,
                          null, null, null, null, null);

            if (infoUsuario != null)
            {
                // Stays empty when the user has no clients, so both tokens then carry an empty
                // client number; with a first client whose NroCliente is 1234, it becomes "1234".
                string nroUsuario = String.Empty;
                //todas las empresas pertenecen al mismo CLIENTE
                if (infoUsuario.Clientes.Count > 0)
                { nroUsuario = infoUsuario.Clientes[0].NroCliente.ToString(); };

                string accesTokenStr = TokenManager.GenerateAccessToken(model.UserName, nroUsuario);
                // The "REFRESH_TK_" prefix is the marker ValidRefreshToken later compares against.
                string refreshTokenStr = TokenManager.GenerateRefreshToken("REFRESH_TK_" + model.UserName, nroUsuario);

                var newTkn = new SetTokens(refreshTokenStr, accesTokenStr);

                return Request.CreateResponse(HttpStatusCode.OK, newTkn);

            }
            else
            {
                MyLog.getLog().Info("Acceso Rechazado Usuario o Contraseña Invalida o Usuario no Autorizado");
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Usuario y/o Contraseña Invalida o No autorizada para el modulo actual.");
            }
        }

        [ResponseType(typeof(List<SetTokens>))]
        [HttpPost]
        public HttpResponseMessage ValidRefreshToken([FromBody] ParamValidRefreshToken model)
        {
            // Rejects the request with 400 and the validation errors before any token work is
            // done.
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            var solicitud = Request;
            MyLog.getLog().Info("Metodo_ValidRefreshToken:" + model.UserName + ") [UserAgent]:" + solicitud.Headers.UserAgent);

            SetTokens newTkn;

            // The result must match the prefixed name exactly, so a token issued for another user,
            // or one without the prefix, falls through to 401.
            string usuario = TokenManager.ValidateToken(model.RefreshToken);
            if (usuario == ("REFRESH_TK_" + model.UserName))
            {
                //Regenerating AccessToken 
                string nroUsuario = TokenManager.GetNroClientePrivenex(model.RefreshToken);

                // A new refresh token is issued along with the access token, so every successful
                // renewal returns a fresh pair.
                string refreshTokenStr = TokenManager.GenerateRefreshToken("REFRESH_TK_" + model.UserName, nroUsuario);
                string accesTokenStr = TokenManager.GenerateAccessToken(model.UserName, nroUsuario);

                newTkn = new SetTokens(refreshTokenStr, accesTokenStr);

                MyLog.getLog().Info("Nuevo Token de Refresco Generado Para Usuario: " + model.UserName);

                return Request.CreateResponse(HttpStatusCode.OK, newTkn);
            }
            else
            {
                MyLog.getLog().Info("Refreshtoken Invalido");
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Refreshtoken Invalido");
            }
        }

        [HttpPost]
        [CustomAuthenticationFilter]
        public HttpResponseMessage Test()
        {
            var solicitud = Request;
            MyLog.getLog().Info("Metodo_Test :[UserAgent]:" + solicitud.Headers.UserAgent);


            // Runs only after CustomAuthenticationFilter admits the request, and queries KitMaria
            // with fixed arguments to confirm that the integration answers.
            KitMaria kit = new KitMaria();
            RespuestaDespachoOficializado oficializado = kit.getDeclaracionOficializada("22777SIMI001202N", "777", "20000000001");

            Console.WriteLine(oficializado.DespachoOficializado.Despacho + " " + oficializado.DespachoOficializado.FechaAVC);

            return Request.CreateResponse(HttpStatusCode.OK, "Exitoso Login" + oficializado.DespachoOficializado.Despacho);
        }

        [ResponseType(typeof(List<SetTokens>))]
        [HttpPost]
        public HttpResponseMessage InfoLogin([FromBody] ParamLoginFull model)
        {
            if (!ModelState.IsValid)
            {
                return Request.CreateResponse(HttpStatusCode.BadRequest, ModelState);
            }

            var solicitud = Request;
            MyLog.getLog().Info("LoginUtils.Login( [UserName]:" + model.UserName + ") [NombreProyecto]:" + model.NombreProyecto + "//" + solicitud.Headers.UserAgent);
            //Obtenemos los datos del usuario y las empresas del alum
            Privenex.Utilidades.General.Entidades.Login.UtilidadesUsuario infoUsuario = LoginUtils.Login(model.UserName, model.Password, model.NombreProyecto,
                          null, null, null, null, null);
            if (infoUsuario != null)
            {
                // Writes the full serialized user object to the log before returning it to the
                // caller.
                var json = JsonConvert.SerializeObject(infoUsuario);
                MyLog.getLog().Info(json);

                return Request.CreateResponse(HttpStatusCode.OK, infoUsuario);

            }
            else
            {
                MyLog.getLog().Info("Acceso Rechazado Usuario o Contraseña Invalida o Usuario no Autorizado");
                return Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Usuario y/o Contraseña Invalida o No autorizada para el modulo actual.");
            }
        }

        /// <summary>
        /// Builds a log line of the form "path - [value] - detail" from the second ':'-separated
        /// part of the Authorization parameter. For example, path "/api/Account/Test", parameter
        /// "abc:123" and detail "ok" give "/api/Account/Test - [123] - ok". A parameter with no ':'
        /// gives no second part.
        /// </summary>
        private string CampoMensajeLog(HttpRequestMessage rs, string Detalle)
        {
            string retorno = String.Empty;
            string endpoint = rs.RequestUri.LocalPath;
            string cuit_token = rs.Headers.Authorization.Parameter;
            string[] partesparamtoken = cuit_token.Split(':');
            string cuit = partesparamtoken[1];
            retorno = endpoint + " - [" + cuit + "] - " + Detalle;

            return retorno;
        }

    }

}
