/*
 * Verifies a reCAPTCHA response token by posting it, together with the configured secret, to the
 * siteverify endpoint. The request can go through an HTTP proxy read from the Proxy configuration
 * section. Verification can be turned off in the GoogleCaptcha settings, in which case every call
 * succeeds. Control blocks on the HTTP call and reports success only when the parsed reply says
 * so.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.DTO.Captcha;
using System.Net.Http;
using Dashboard.Backend.BLL.DTO.Config;

namespace Dashboard.Backend.BLL.Managers
{
    public class CaptchaManager : ICaptchaManager
    {
        private const string RecaptchaVerifyUrl = "https://www.google.com/recaptcha/api/siteverify";
        private readonly IConfiguration _configuration;
        public CaptchaManager(IConfiguration configuration)
        {
            _configuration = configuration;
        }
        //Kontroller =================
        public GenericResponse<GoogleCaptchaResponse> Control(string gresponse)
        {
            var res = new GenericResponse<GoogleCaptchaResponse>();
            var proxySettings = _configuration.GetSection("Proxy").Get<ProxySetting>();
            var captchaSettings = _configuration.GetSection("GoogleCaptcha").Get<GoogleCaptchaSetting>();

            // With Check false, no request is sent and success is true.
            if (!captchaSettings.Check)
            {
                res.success = true;
                return res;
            }

            using (var wb = new HttpClient())
            {
                var httpClientHandler = new HttpClientHandler();

                // A proxy is used only when both host and port are set, and credentials are added
                // only when both username and password are set. The proxy address always uses the
                // http scheme.
                if (proxySettings != null && !string.IsNullOrEmpty(proxySettings.Host) && !string.IsNullOrEmpty(proxySettings.Port))
                {

                    var proxy = new WebProxy
                    {
                        Address = new Uri($"http://{proxySettings.Host}:{proxySettings.Port}"),
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false
                    };

                    if (!string.IsNullOrEmpty(proxySettings.Username) && !string.IsNullOrEmpty(proxySettings.Password))
                    {
                        proxy.Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password);
                    }

                    httpClientHandler.Proxy = proxy;
                }

                // Passing true hands ownership of the handler to this client, and disposing the
                // client on every return disposes the handler too.
                using var client = new HttpClient(httpClientHandler, true);

                // Blank tokens and tokens over 4000 characters are turned away before any request,
                // with success false and no data.
                if (string.IsNullOrWhiteSpace(gresponse) || gresponse.Length > 4000)
                    return res; // data boş

                var content = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "secret", captchaSettings.SecretKey ?? "" },
                    { "response", gresponse }
                });

                try
                {
                    // .Result blocks the calling thread until the POST and the body read complete.
                    // A network error surfaces here as an AggregateException, and the finally
                    // block still disposes the form content.
                    var jsonResult = client.PostAsync(string.IsNullOrEmpty(captchaSettings.VerifyUrl) ? RecaptchaVerifyUrl : captchaSettings.VerifyUrl, content).Result.Content.ReadAsStringAsync().Result;

                    if (!string.IsNullOrWhiteSpace(jsonResult))
                    {
                        res.data = JsonConvert.DeserializeObject<GoogleCaptchaResponse>(jsonResult);
                    }

                    // An empty body, or a reply whose Success is false, leaves success false. Data
                    // may still hold the parsed reply for the caller to inspect.
                    if (res.data?.Success ?? false)
                    {
                        res.success = true;
                        return res;
                    }


                    return res;
                }
                finally
                {
                    content?.Dispose();
                }
            }
        }
    }
}
