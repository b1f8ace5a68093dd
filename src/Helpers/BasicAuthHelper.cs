/*
 * Sends one GET request with an HTTP Basic Authorization header built from two configuration
 * values, and returns the response to the caller.
 */
using Microsoft.Extensions.Configuration;
using System.Net.Http.Headers;
using System.Text;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class BasicAuthHelper
    {
        /// <summary>
        /// Repeats a GET with Basic credentials from BaseConfig:CacheBasicAuthUsername and
        /// BaseConfig:CacheBasicAuthPassword.
        /// </summary>
        public static async Task<HttpResponseMessage> SendWithBasicAuthAsync(IConfiguration configuration, HttpClient client, string url)
        {
            // Basic credentials take the form user:password. A missing key interpolates as empty,
            // so a missing password gives "name:".
            var credentials = $"{configuration["BaseConfig:CacheBasicAuthUsername"]}:{configuration["BaseConfig:CacheBasicAuthPassword"]}";
            // The request is disposed when the method returns. The response is not disposed, so
            // the caller owns it.
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            // The UTF-8 bytes of the pair are Base64-encoded, as the Basic scheme requires.
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
            return await client.SendAsync(request);
        }
    }
}
