using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace Privenex.AvisodeCargaApiNet.Controllers
{
    /// <summary>
    /// Tokens JWT firmados (HMAC SHA256, clave appSettings "TokenKey") con el nombre del usuario, el
    /// numero de cliente Privenex y el tipo (acceso o refresco). El de acceso dura "TokenMinutos"
    /// minutos (60 si falta); el de refresco, 7 dias.
    /// </summary>
    public static class TokenManager
    {
        public const string TipoAcceso = "access";
        const string TipoRefresco = "refresh";
        const string ClaimNroCliente = "NroClientePrivenex";
        const string ClaimTipo = "TipoToken";

        public static string GenerateAccessToken(string UserName, string NroCliente)
        {
            int minutos;
            if (!int.TryParse(ConfigurationManager.AppSettings["TokenMinutos"], out minutos)) minutos = 60;
            return GenerarToken(UserName, NroCliente, TipoAcceso, DateTime.UtcNow.AddMinutes(minutos));
        }

        public static string GenerateRefreshToken(string UserName, string NroCliente)
        {
            return GenerarToken(UserName, NroCliente, TipoRefresco, DateTime.UtcNow.AddDays(7));
        }

        /// <summary>Claims de un token de firma y vigencia validas; null en otro caso.</summary>
        public static ClaimsPrincipal GetPrincipal(string Token)
        {
            try
            {
                var parametros = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ValidateLifetime = true,
                    ClockSkew = TimeSpan.Zero,
                    IssuerSigningKey = Clave()
                };
                SecurityToken validado;
                return new JwtSecurityTokenHandler().ValidateToken(Token, parametros, out validado);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Nombre del usuario de un token valido; null si no lo es.</summary>
        public static string ValidateToken(string Token)
        {
            return GetPrincipal(Token)?.FindFirst(ClaimTypes.Name)?.Value;
        }

        public static string GetNroClientePrivenex(string Token)
        {
            return GetPrincipal(Token)?.FindFirst(ClaimNroCliente)?.Value;
        }

        public static string GetTipoToken(ClaimsPrincipal Principal)
        {
            return Principal?.FindFirst(ClaimTipo)?.Value;
        }

        /// <summary>
        /// Token y usuario del encabezado "Authorization: Bearer token:usuario"; null si falta o no
        /// tiene esa forma.
        /// </summary>
        public static Tuple<string, string> GetTokenAndUser(HttpRequestMessage Request)
        {
            string parametro = Request?.Headers.Authorization?.Parameter;
            if (string.IsNullOrEmpty(parametro)) return null;
            string[] partes = parametro.Split(':');
            if (partes.Length != 2) return null;
            return Tuple.Create(partes[0], partes[1]);
        }

        static string GenerarToken(string UserName, string NroCliente, string Tipo, DateTime Vence)
        {
            var descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[]
                {
                    new Claim(ClaimTypes.Name, UserName ?? string.Empty),
                    new Claim(ClaimNroCliente, NroCliente ?? string.Empty),
                    new Claim(ClaimTipo, Tipo)
                }),
                NotBefore = DateTime.UtcNow,
                Expires = Vence,
                SigningCredentials = new SigningCredentials(Clave(), SecurityAlgorithms.HmacSha256Signature)
            };
            var handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(handler.CreateToken(descriptor));
        }

        static SymmetricSecurityKey Clave()
        {
            string clave = ConfigurationManager.AppSettings["TokenKey"];
            if (string.IsNullOrEmpty(clave)) throw new ConfigurationErrorsException("Falta appSettings TokenKey");
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(clave));
        }
    }
}
