/*
 * Pushes publish data to another server over HTTP. Each public call first logs in to the target
 * with credentials from IRemoteServerSettingsProvider to get a bearer token. When BaseConfig
 * selects upload mode, it then uploads the files a request refers to using that token, and only
 * afterwards posts the request as JSON. All HTTP calls use the named client
 * "HttpClientWithSSLUntrusted" and block on their tasks, so every method is synchronous to its
 * caller. Remote settings are read again on each call, while BaseConfig is bound once in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Response;
using static Entities.Dtos.PFile;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishSyncClient : IPublishSyncClient
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly BaseConfig _baseConfig;
        private readonly ILogger<PublishSyncClient> _logger;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;

        public PublishSyncClient(IHttpClientFactory clientFactory,
                                 IConfiguration configuration,
                                 ILogger<PublishSyncClient> logger,
                                 IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _clientFactory = clientFactory;
            // Bound once at construction, so this instance does not see later changes to the
            // BaseConfig section.
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
            _logger = logger;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
        }

        /// <summary>
        /// Hedef (yayın) sunucusuna giriş yapıp token alır. Dosya yükleme ve API çağrılarında
        /// aynı kullanıcıyla bu token kullanılır.
        /// </summary>
        /// <param name="nextServer">Token alınacak hedef sunucu (nextCmsUrl)</param>
        private string Login(string nextServer)
        {
            // The username and password always come from the nextCms settings, even when
            // nextServer is the prevCMSServer passed to Post or UploadFilesIfEnabled.
            var remote = _remoteServerSettingsProvider.Get();
            var credentialBody = new
            {
                username = remote.NextCmsUsername,
                password = remote.NextCmsPassword,
                hardwareId = ""
            };
            var content = new StringContent(JsonConvert.SerializeObject(credentialBody), Encoding.UTF8, "application/json");

            // The address check runs after the body is built but before any client is created, so
            // a blank target fails without a network call.
            if (string.IsNullOrWhiteSpace(nextServer))
            {
                throw new InvalidOperationException("Yayın yapılacak hedef sunucu adresi (Ayar: 'nextCmsUrl') tanımlı değil.");
            }

            using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                var response = client.PostAsync(nextServer + "/auth/sync-login", content).Result;
                var responseString = response.Content.ReadAsStringAsync().Result;

                LoginResponse loginResponse = null;
                try
                {
                    // A body that is not valid JSON leaves loginResponse null. That case, like a
                    // missing Data or Token, ends in the exception below, which reports the HTTP
                    // status code.
                    loginResponse = JsonConvert.DeserializeObject<LoginResponse>(responseString);
                }
                catch (JsonException)
                {
                    // hedef sunucu beklenen formatta yanıt vermediyse aşağıdaki boş token kontrolüne düşer
                }

                var token = loginResponse?.Data?.Token;
                if (string.IsNullOrWhiteSpace(token))
                {
                    throw new InvalidOperationException(
                        $"Hedef sunucuda ({nextServer}) yayın kullanıcısıyla oturum açılamadı (HTTP {(int)response.StatusCode}). " +
                        $"Ayar Yönetimi'ndeki nextCmsUsername/nextCmsPassword bilgilerini ve sunucunun erişilebilirliğini kontrol edin.");
                }

                return token;
            }
        }

        public string Post(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "")
        {
            var response = string.Empty;
            // The login target is the configured nextCmsUrl unless a non-empty prevCMSServer is
            // given, in which case that server is used instead. The JSON itself still goes to
            // serviceUrl.
            var targetServer = _remoteServerSettingsProvider.Get().NextCmsUrl;
            if (!string.IsNullOrEmpty(prevCMSServer))
            {
                targetServer = prevCMSServer;
            }
            // Whatever userToken the caller passes is replaced by a fresh token from Login, which
            // throws rather than returning a blank one, so each Post logs in again.
            userToken = Login(targetServer);

            if (!string.IsNullOrWhiteSpace(userToken))
            {
                // Upload mode ise paketin referans verdiği dosyalar JSON gitmeden ÖNCE
                // aynı kullanıcı oturumuyla yüklenir.
                if (PublishFileTransfer.IsUploadMode(_baseConfig))
                {
                    var links = PublishFileTransfer.CollectFileLinks(request);
                    if (links.Any())
                    {
                        // For a FileModel request every collected link is uploaded; any other
                        // package is sent with onlyMissing set to true.
                        var onlyMissing = !(request is FileModel);
                        _logger.LogInformation(
                            "PublishSyncClient: paket öncesi dosya yükleme başlıyor. Endpoint: {ServiceUrl}, Paket: {PackageType}, Dosya sayısı: {Count}, SadeceEksikler: {OnlyMissing}",
                            serviceUrl, request.GetType().Name, links.Count, onlyMissing);

                        // Files go to the server base that GetServerBaseUrl derives from
                        // serviceUrl, using the same token as the JSON post that follows.
                        var uploadResult = UploadFiles(PublishFileTransfer.GetServerBaseUrl(serviceUrl), links, userToken, onlyMissing);
                        if (!uploadResult.success)
                        {
                            _logger.LogError(
                                "PublishSyncClient: dosya yüklenemediği için paket gönderilmedi. Endpoint: {ServiceUrl}, Paket: {PackageType}, Hata: {Error}",
                                serviceUrl, request.GetType().Name, uploadResult.error);
                            // If the upload fails, the package is not posted; the caller instead
                            // gets a JSON string with success false, the upload error and null
                            // data.
                            return JsonConvert.SerializeObject(new { success = false, error = uploadResult.error, data = (object)null });
                        }
                    }
                }

                using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
                {
                    client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
                    client.BaseAddress = new Uri(serviceUrl);
                    string json = JsonConvert.SerializeObject(request);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");
                    // The raw response body is returned as a string whatever the HTTP status; the
                    // caller does the parsing.
                    response = client.PostAsync(serviceUrl, content).Result.Content.ReadAsStringAsync().Result;
                }
            }
            return response;
        }

        /// <summary>
        /// Verilen linkleri hedef sunucuya yükler (upload modu değilse no-op;
        /// yükleme başarısızsa (false, hata mesajı) döner).
        /// </summary>
        public (bool success, string message) UploadFilesIfEnabled(string targetServer, IEnumerable<string> links, bool onlyMissing = false, string prevCMSServer = "")
        {
            // Null links become an empty list, blank entries are dropped and duplicates removed,
            // so ["a", "", "a", null] yields ["a"].
            var linkList = links?.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToList() ?? new List<string>();

            // This return comes before Login, so with upload mode off or nothing to send, no
            // request reaches any server.
            if (!PublishFileTransfer.IsUploadMode(_baseConfig) || !linkList.Any())
            {
                return (true, null);
            }

            // targetServer is only the upload destination. The login goes to nextCmsUrl or
            // prevCMSServer, which may be a different address.
            var targetServerUrl = _remoteServerSettingsProvider.Get().NextCmsUrl;
            if (!string.IsNullOrEmpty(prevCMSServer))
            {
                targetServerUrl = prevCMSServer;
            }
            var userToken = Login(targetServerUrl);
            if (string.IsNullOrWhiteSpace(userToken))
            {
                _logger.LogError("PublishSyncClient: dosya yükleme için hedef sunucuya giriş yapılamadı. Sunucu: {Server}", targetServerUrl);
                return (false, "Hedef sunucuya giriş yapılamadı.");
            }

            _logger.LogInformation(
                "PublishSyncClient: dosya yükleme başlıyor. Hedef: {Target}, Dosya sayısı: {Count}, SadeceEksikler: {OnlyMissing}",
                targetServer, linkList.Count, onlyMissing);
            return UploadFiles(targetServer, linkList, userToken, onlyMissing);
        }

        /// <summary>
        /// Verilen linkleri aynı kullanıcı oturumuyla (aynı token) hedef sunucuya yükler.
        /// </summary>
        /// <returns>(true, null) başarı, (false, hata mesajı) herhangi bir yükleme hatasında.</returns>
        private (bool success, string error) UploadFiles(string targetServer, IEnumerable<string> links, string userToken, bool onlyMissing = false)
        {
            using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
                // GetAwaiter().GetResult() waits for the whole batch on the calling thread, and
                // the client with its Authorization header is disposed only after UploadManyAsync
                // has finished.
                return PublishFileTransfer.UploadManyAsync(client, targetServer, links, _baseConfig, onlyMissing, _logger).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Only Data.Token is read from the login reply; Status is deserialized but not checked.
        /// </summary>
        private class LoginResponse
        {
            public bool Status { get; set; }
            public ResponseData Data { get; set; }
        }

        private class ResponseData
        {
            public string Token { get; set; }
        }
    }
}
