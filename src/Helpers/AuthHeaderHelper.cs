/*
 * Builds an Authorization header value with the Bearer scheme and the given token.
 */
using System.Net.Http.Headers;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class AuthHeaderHelper
    {
        public static AuthenticationHeaderValue Bearer(string token) => new AuthenticationHeaderValue("Bearer", token);
    }
}
