/*
 * Settings for issuing tokens; SecurityKeyHelper.CreateSecurityKey can turn the SecurityKey string
 * into a signing key.
 */
namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class TokenOptions
    {
        public string Audience { get; set; }
        public string Issuer { get; set; }
        public int AccessTokenExpiration { get; set; }
        public string SecurityKey { get; set; }
    }
}
