/*
 * Publishes a request to another server in two HTTP steps. First it logs in at the target's
 * /auth/login with the upload credentials from the BaseConfig section and reads a token from the
 * JSON reply. Then it posts the request as JSON to serviceUrl, sending that token as a Bearer
 * header. The login goes to BaseConfig.NextServer unless prevCMSServer is given. Each step uses
 * its own HttpClient from the factory, and the body of the second response is returned as a
 * string.
 */
using System.Text;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishSyncClient : IPublishSyncClient
    {                            
        /// <summary>
        /// These classes model the shape of the login reply. Json.NET matches property names
        /// case-insensitively, and only Data.Token is read; Status is not consulted.
        /// </summary>
        private class ResponseData                          
        {                                                   
            public string? Token { get; set; }            
        }                                               
                                                     private class LoginResponse                         
        {                                                   
            public bool Status { get; set; }              
            public ResponseData? Data { get; set; }
        }
        private readonly System.Net.Http.IHttpClientFactory _clientFactory;
        private readonly BaseConfig _baseConfig;

        public PublishSyncClient(System.Net.Http.IHttpClientFactory clientFactory, IConfiguration configuration)
        {
            _clientFactory = clientFactory;
            // Bound once in the constructor, so Post does not see configuration changes made after
            // construction.
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
        }

        public string Post(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "")
        {
            var result = string.Empty;

            var loginInput = new
            {
                username = _baseConfig.UploadPathUsername,
                password = _baseConfig.UploadPathPassword,
                captchaReq = ""
            };
            var serverAdress = _baseConfig.NextServer;
            // A non-empty prevCMSServer replaces NextServer for the login URL only; the second
            // post still goes to serviceUrl.
            if (!string.IsNullOrEmpty(prevCMSServer))
                serverAdress = prevCMSServer;
            var postLoginStringContent = new StringContent(JsonConvert.SerializeObject(loginInput), Encoding.UTF8, "application/json");
            // The empty-address check throws before any network call is made.
            if (string.IsNullOrWhiteSpace(serverAdress))
            {
                throw new InvalidOperationException("Yayın yapılacak hedef sunucu adresi (BaseConfig:NextServer) tanımlı değil.");
            }
            using (var client = _clientFactory.CreateClient())
            {
                var loginResponse = client.PostAsync(serverAdress + "/auth/login", postLoginStringContent).Result;
                var content = loginResponse.Content.ReadAsStringAsync().Result;
                LoginResponse? deserialized = null;
                try
                {
                    deserialized = JsonConvert.DeserializeObject<LoginResponse>(content);
                }
                catch (JsonException)
                {
                    // Hedef sunucu geçerli bir JSON dönmediyse deserialized null kalır ve
                    // aşağıdaki kontrol çağırana anlamlı bir hata verir.
                }
                // The userToken argument is overwritten with the login token, so the value the
                // caller passed is not used for the publish call.
                userToken = deserialized?.Data?.Token;

                if (string.IsNullOrWhiteSpace(userToken))
                {
                    throw new InvalidOperationException(
                        $"Hedef sunucuda ({serverAdress}) yayın kullanıcısıyla oturum açılamadı (HTTP {(int)loginResponse.StatusCode}). " +
                        "BaseConfig:UploadPathUsername/UploadPathPassword bilgilerini ve sunucunun erişilebilirliğini kontrol edin.");
                }
            }

            if(!string.IsNullOrWhiteSpace(userToken))
            {
                using (var client = _clientFactory.CreateClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", userToken);
                    // serviceUrl serves both as the BaseAddress and as the absolute request URI.
                    client.BaseAddress = new Uri(serviceUrl);
                    var postPublishStringContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                    var response = client.PostAsync(serviceUrl, postPublishStringContent).Result;
                    // The body is read without checking the status code, so an error reply from
                    // the target is returned the same way as a success.
                    result = response.Content.ReadAsStringAsync().Result;
                }
            }
            
            return result;
        }
    }
}
