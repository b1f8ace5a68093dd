/*
 * Holds an issued token string, its refresh token and its expiry time.
 */
using System;

namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class AccessToken
    {
        public string Token { get; set; }
        public string RefreshYoken { get; set; }
        public DateTime Expiration { get; set; }
    }
}
