/*
 * Calls a remote CMS server over HTTP. Each call first logs in to get a bearer token, then makes a
 * GET or POST with it and returns the raw response as text or bytes. Every public method does its
 * own login round trip: it posts a JSON body with username, password and an empty code to the host
 * plus "/auth/login", reads Data.Token from the reply through LoginResponse, and then creates a
 * fresh named client for the real call. The GET methods take credentials from the setting service
 * and the host from BaseConfig:NextServer, while the POST method takes both credentials and host
 * from configuration. All network and setting calls block on their tasks, so the methods run
 * synchronously.
 */
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.DTO.Response.RolePermission;
using Newtonsoft.Json;
using static Dashboard.Backend.BLL.Managers.ProdManager;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Text;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Keeps no state between calls beyond the injected dependencies. The client factory,
    /// configuration and setting service are dereferenced without checks, so they must be non-null
    /// when a method runs.
    /// </summary>
    public class ProdManager : IProdService
    {
        private readonly IHttpClientFactory? _clientFactory;
        /// <summary>
        /// Read for BaseConfig:NextServer in every method and for the BaseConfig:UploadPath
        /// credentials in the POST method.
        /// </summary>
        private IConfiguration? _configuration;
        /// <summary>
        /// Supplies the stored CMS login credentials, looked up by setting name, for the two GET
        /// methods.
        /// </summary>
        private readonly ISettingService _settingService;
        private readonly Microsoft.Extensions.Logging.ILogger<ProdManager> _logger;
        public ProdManager(
            IHttpClientFactory? clientFactory,
            IConfiguration? configuration,
            ISettingService settingService,
            Microsoft.Extensions.Logging.ILogger<ProdManager> logger)
        {
            _configuration = configuration;
            _clientFactory = clientFactory;
            _settingService = settingService;
            _logger = logger;
        }

        /// <summary>
        /// Logs in, then sends a GET to the NextServer host joined with serviceUrl and returns the
        /// response body as text. Returns null before any network call if either stored credential
        /// lookup fails. serviceUrl is expected to be a path that is appended directly to the host
        /// value, so it needs its own leading separator.
        /// </summary>
        public string HttpGetClient(
            string serviceUrl,
            string userToken,
            string username = "",
            string password = "")
        {
            // Next Cms giriş yapılıyor....
            var __next_cmsUrl = _configuration.GetSection("BaseConfig:NextServer").Value;
            // Both lookups must report Success; the SET_Value of each then becomes the login body.
            var __next_cmsUsername = _settingService.GetByName("nextCmsUsername").GetAwaiter().GetResult();
            var __next_cmsPassword = _settingService.GetByName("nextCmsPassword").GetAwaiter().GetResult();

            if (!__next_cmsUsername.Success || !__next_cmsPassword.Success)
            {
                _logger.LogError("NextCMS kullanıcı bilgileri alınamadı");
                return null;
            }

            // The login body always carries an empty code field next to the two credentials.
            var __next_cms_jsonObject = JsonConvert.SerializeObject(new
            {
                username = __next_cmsUsername.Data.SET_Value,
                password = __next_cmsPassword.Data.SET_Value,
                code = ""
            });

            var __next_cms_content = new StringContent(__next_cms_jsonObject, Encoding.UTF8, "application/json");


            // Each request gets its own client from the factory under this name, and the client is
            // disposed when the block ends.
            using (var nexthttpClient = this._clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                var nextloginResponse = nexthttpClient.PostAsync(__next_cmsUrl + "/auth/login", __next_cms_content).Result;
                using (HttpContent httpContent = nextloginResponse.Content)
                {
                    string cmsResult = httpContent.ReadAsStringAsync().Result;
                    var cmsResultObject = JsonConvert.DeserializeObject<LoginResponse>(cmsResult);
                    // Whatever userToken the caller passed is replaced here, so the bearer header
                    // below carries the fresh login token. A null token leaves no bearer header,
                    // and a reply with no data object makes this line throw.
                    userToken = cmsResultObject.Data.Token;
                }
            }

            using (var httpClient = this._clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                // Basic auth is set only when both username and password are non-empty. The bearer
                // check after it overwrites the same header whenever the login produced a token,
                // so Basic is only sent when the token is blank.
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    var byteArray = Encoding.ASCII.GetBytes($"{username}:{password}");
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                }

                if (!string.IsNullOrWhiteSpace(userToken))
                {
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", userToken);
                }

                // For example, a serviceUrl of "/items" becomes the NextServer value followed by
                // "/items". The same absolute URI is used as BaseAddress and as the request
                // target.
                serviceUrl = __next_cmsUrl + serviceUrl;
                httpClient.BaseAddress = new Uri(serviceUrl);
                var responseTask = httpClient.GetAsync(serviceUrl).Result;
                using (HttpContent httpContent = responseTask.Content)
                {
                    // The body is returned whatever the status code, so error replies come back as
                    // text too.
                    string result = httpContent.ReadAsStringAsync().Result;
                    return result;
                }
            }
        }

        /// <summary>
        /// Logs in with the BaseConfig:UploadPathUsername and UploadPathPassword values, then posts
        /// request serialized as JSON to serviceUrl and returns the reply body. Unlike the GET
        /// methods, serviceUrl is used as given and is not prefixed with the host, so it must be
        /// absolute. The result is an empty string when the login yields no token.
        /// </summary>
        public string HttpPostClient(
            string serviceUrl,
            object request,
            string userToken,
            string username = "",
            string password = "",
            string prevCMSServer = "")
        {
            var result = string.Empty;
            var cmsHost = _configuration.GetSection("BaseConfig:NextServer").Value;

            // A non-empty prevCMSServer replaces the host for the login request only; the later
            // POST still goes to serviceUrl.
            if (!string.IsNullOrEmpty(prevCMSServer))
            {
                cmsHost = prevCMSServer;
            }

            var jsonObject = JsonConvert.SerializeObject(
                                                     new
                                                     {
                                                         username = _configuration.GetSection("BaseConfig:UploadPathUsername").Value,
                                                         password = _configuration.GetSection("BaseConfig:UploadPathPassword").Value,
                                                         code = ""
                                                     });
            var content = new StringContent(jsonObject, Encoding.UTF8, "application/json");

            using (var httpClient = this._clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                var responseTask = httpClient.PostAsync(cmsHost + "/auth/login", content).Result;
                using (HttpContent httpContent = responseTask.Content)
                {
                    string cmsResult = httpContent.ReadAsStringAsync().Result;
                    var cmsResultObject = JsonConvert.DeserializeObject<LoginResponse>(cmsResult);
                    // The caller's userToken is replaced by the login token here, exactly as in
                    // the GET methods.
                    userToken = cmsResultObject.Data.Token;
                }
            }

            // A blank token skips the POST entirely, so the method returns string.Empty.
            if (!string.IsNullOrWhiteSpace(userToken))
            {
                using var httpClientWithTokenAuth = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
                httpClientWithTokenAuth.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", userToken);
                httpClientWithTokenAuth.BaseAddress = new Uri(serviceUrl);
                
                    var requestJObject = JsonConvert.SerializeObject(request);
                    var requestContent = new StringContent(requestJObject, Encoding.UTF8, "application/json");
                    // The reply is read without a status check, so non-2xx bodies are returned as
                    // well.
                    var responseTask = httpClientWithTokenAuth.PostAsync(serviceUrl, requestContent).Result;
                    using (HttpContent httpContent = responseTask.Content)
                    {
                        result = httpContent.ReadAsStringAsync().Result;
                    }
                
            }

            return result;
        }

        /// <summary>
        /// Follows the same login, header and URL steps as HttpGetClient, but returns the raw
        /// response bytes. Returns null when a credential lookup fails or when the reply status is
        /// not 2xx.
        /// </summary>
        public byte[] HttpGetClientBytes(
            string serviceUrl,
            string userToken,
            string username = "",
            string password = "")
        {
            // Next Cms giriş yapılıyor....
            var __next_cmsUrl = _configuration.GetSection("BaseConfig:NextServer").Value;
            // These use the same setting names as HttpGetClient, and a failure in either one
            // returns null.
            var __next_cmsUsername = _settingService.GetByName("nextCmsUsername").GetAwaiter().GetResult();
            var __next_cmsPassword = _settingService.GetByName("nextCmsPassword").GetAwaiter().GetResult();

            if (!__next_cmsUsername.Success || !__next_cmsPassword.Success)
            {
                _logger.LogError("NextCMS kullanıcı bilgileri alınamadı");
                return null;
            }

            var __next_cms_jsonObject = JsonConvert.SerializeObject(new
            {
                username = __next_cmsUsername.Data.SET_Value,
                password = __next_cmsPassword.Data.SET_Value,
                code = ""
            });

            var __next_cms_content = new StringContent(__next_cms_jsonObject, Encoding.UTF8, "application/json");


            using (var nexthttpClient = this._clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                var nextloginResponse = nexthttpClient.PostAsync(__next_cmsUrl + "/auth/login", __next_cms_content).Result;
                using (HttpContent httpContent = nextloginResponse.Content)
                {
                    string cmsResult = httpContent.ReadAsStringAsync().Result;
                    var cmsResultObject = JsonConvert.DeserializeObject<LoginResponse>(cmsResult);
                    // The incoming userToken is overwritten by the login token, so only the
                    // server-issued token is ever sent.
                    userToken = cmsResultObject.Data.Token;
                }
            }

            using (var httpClient = this._clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    var byteArray = Encoding.ASCII.GetBytes($"{username}:{password}");
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                }

                if (!string.IsNullOrWhiteSpace(userToken))
                {
                    httpClient.DefaultRequestHeaders.Authorization =
                        new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", userToken);
                }

                // The host and path are joined the same way as in HttpGetClient.
                serviceUrl = __next_cmsUrl + serviceUrl;
                httpClient.BaseAddress = new Uri(serviceUrl);
                var httpResponseMessage = httpClient.GetAsync(serviceUrl).Result;

                // Binary prosesi yalnızca başarılı (2xx) HttpStatusCode durumunda çalışacak.
                if (httpResponseMessage.IsSuccessStatusCode)
                {
                    return httpResponseMessage.Content.ReadAsByteArrayAsync().Result;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Target type for the login reply JSON; of its members, these methods only read
        /// Data.Token.
        /// </summary>
        public class LoginResponse
        {
            public bool Status { get; set; }
            public ResponseData Data { get; set; }
        }

        /// <summary>
        /// Holds the token that becomes the Bearer header value.
        /// </summary>
        public class ResponseData
        {
            public string Token { get; set; }
        }
    }
}
