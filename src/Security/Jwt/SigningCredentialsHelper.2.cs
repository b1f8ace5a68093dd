/*
 * Pairs the given security key with the HMAC-SHA256 signature algorithm to produce signing
 * credentials.
 */
using Microsoft.IdentityModel.Tokens;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class SigningCredentialsHelper
    {
        public static SigningCredentials CreateSigningCredentials(SecurityKey securityKey) => new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256Signature);
    }
}
