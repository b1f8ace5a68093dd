/*
 * Wraps the UTF-8 bytes of a key string as a symmetric security key.
 */
using Microsoft.IdentityModel.Tokens;
using System.Text;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class SecurityKeyHelper
    {
        public static SecurityKey CreateSecurityKey(string securityKey) => new SymmetricSecurityKey(Encoding.UTF8.GetBytes(securityKey));
    }
}
