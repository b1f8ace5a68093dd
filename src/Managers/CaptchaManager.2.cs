/*
 * Verifies a reCAPTCHA response token against Google's siteverify endpoint, reading the
 * GoogleCaptcha and Proxy configuration sections on every call. When the captcha setting's Check
 * flag is off, every call succeeds without a request. Otherwise the request goes out, through the
 * configured proxy when host and port are set, and success follows the Success field of the parsed
 * reply.
 */
using Dashboard.Backend.BLL.DTO.Captcha;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net;


namespace Dashboard.Backend.BLL.Managers
{
    public class CaptchaManager: ICaptchaManager
    {
        private readonly IConfiguration _configuration;
        public CaptchaManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Runs synchronously by waiting on both the request and the body read.
        /// </summary>
        public GenericResponse<GoogleCaptchaResponse> Control(string gresponse)
        {
            GenericResponse<GoogleCaptchaResponse> response = new();
            var proxyConfig = _configuration.GetSection("Proxy").Get<ProxySetting>();
            var captchaConfig = _configuration.GetSection("GoogleCaptcha").Get<GoogleCaptchaSetting>();
            if (!captchaConfig.Check)
            {
                response.success = true;
                return response;
            }
            using (var client = new HttpClient())
            {
                // Proxy oluşturuluyor
                var handler = new HttpClientHandler();
                // A proxy is used only when both host and port are non-empty, and credentials are
                // attached only when both username and password are set.
                if (proxyConfig != null &&
                    !string.IsNullOrEmpty(proxyConfig.Host) &&
                    !string.IsNullOrEmpty(proxyConfig.Port))
                {
                    var proxy = new WebProxy()
                    {
                        Address = new Uri($"http://{proxyConfig.Host}:{proxyConfig.Port}"),
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false,
                    };

                    if (!string.IsNullOrEmpty(proxyConfig.Username) &&
                        !string.IsNullOrEmpty(proxyConfig.Password))
                    {
                        proxy.Credentials = new NetworkCredential(proxyConfig.Username, proxyConfig.Password);
                    }

                    handler.Proxy = proxy;
                }

                // This client is built on the handler that carries the proxy, so it, not the outer
                // client, sends the request.
                using var httpClient = new HttpClient(handler);

                // Regular request
                var result = httpClient
                    .GetAsync($"https://www.google.com/recaptcha/api/siteverify?secret={captchaConfig.SecretKey}&response={gresponse}")
                    .Result.Content.ReadAsStringAsync().Result;

                // The reply is parsed only when its body has non-whitespace content.
                if (!string.IsNullOrWhiteSpace(result.ToString()))
                    response.data = JsonConvert.DeserializeObject<GoogleCaptchaResponse>(result.ToString());

                // success is set only when Google reports Success; a failed verification still
                // returns the parsed data, with success untouched.
                if (response.data.Success)
                {
                    response.success = true;
                    return response;
                }
                else
                    return response;
            }
        }
    }
}
