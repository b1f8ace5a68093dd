/*
 * Settings holder for token audience, issuer, access token expiration and the signing key string.
 */
using Newtonsoft.Json;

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
