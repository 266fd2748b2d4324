/*
 * Authorization filter for controllers or actions. It reads the token and user from the request
 * and resolves the token to a principal. The call goes through only when the token is of the
 * access type and belongs to the named user, and that principal is then placed on the request.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// Deja pasar solo un token de acceso valido del usuario que nombra el encabezado
    /// "Authorization: Bearer token:usuario"; si no, responde 401.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class CustomAuthenticationFilterAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var tokenYUsuario = TokenManager.GetTokenAndUser(actionContext.Request);
            ClaimsPrincipal principal = tokenYUsuario == null ? null : TokenManager.GetPrincipal(tokenYUsuario.Item1);
            // The short-circuit matters here: principal is null whenever tokenYUsuario is null, so
            // Item2 is read only after a token was found.
            if (principal == null || TokenManager.GetTipoToken(principal) != TokenManager.TipoAcceso
                || principal.FindFirst(ClaimTypes.Name)?.Value != tokenYUsuario.Item2)
            {
                actionContext.Response = actionContext.Request.CreateErrorResponse(HttpStatusCode.Unauthorized, "Token invalido o vencido");
                return;
            }
            actionContext.RequestContext.Principal = principal;
        }
    }
}
