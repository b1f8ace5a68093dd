/*
 * Turns a string secret into a symmetric signing key from its UTF-8 bytes, so the same string
 * always yields the same key.
 */
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class SecurityKeyHelper
    {
        public static SecurityKey CreateSecurityKey(string securityKey)
        {
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(securityKey));
        }
    }
}
