/*
 * Request bodies for logging in and refreshing tokens, plus the token pair that is returned; the
 * Required marks only feed Web API model-state validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    public class ParamLogin
    {
        [Required] public string UserName { get; set; }
        [Required] public string Password { get; set; }
    }

    public class ParamLoginFull
    {
        [Required] public string UserName { get; set; }
        [Required] public string Password { get; set; }
        [Required] public string NombreProyecto { get; set; }
    }

    public class ParamValidRefreshToken
    {
        [Required] public string UserName { get; set; }
        [Required] public string RefreshToken { get; set; }
    }

    public class SetTokens
    {
        /// <summary>
        /// The refresh token comes first in the constructor and the access token second, so
        /// swapping the arguments swaps the returned tokens.
        /// </summary>
        public SetTokens(string RefreshToken, string AccessToken)
        {
            this.RefreshToken = RefreshToken;
            this.AccessToken = AccessToken;
        }

        public string RefreshToken { get; set; }
        public string AccessToken { get; set; }
    }
}
