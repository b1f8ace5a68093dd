/*
 * Wraps a given key in signing credentials that use HMAC-SHA256, so any token signed with them
 * carries that algorithm.
 */
using Microsoft.IdentityModel.Tokens;


namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class SigningCredentialsHelper
    {
        public static SigningCredentials CreateSigningCredentials(SecurityKey securityKey)
        {
            return new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256);
        }
    }
}
