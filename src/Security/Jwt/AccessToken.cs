/*
 * Carries an issued token string, a refresh value and an expiry time.
 */
namespace Dashboard.Backend.BLL.Security.Jwt
{
    public class AccessToken
    {
        public string Token { get; set; }
        public string RefreshYoken { get; set; }
        public DateTime Expiration { get; set; }
    }
}
