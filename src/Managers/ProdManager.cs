/*
 * Calls a remote CMS over HTTP with connection settings read from IRemoteServerSettingsProvider on
 * every call. Each public method first logs in at /auth/sync-login with the configured username
 * and password and takes the token from the LoginResponse. It then sends the real GET or POST with
 * that token as a Bearer header, blocking on each async call through .Result. The GET methods
 * build their target with BuildNextServerUri, which keeps the request on the configured server's
 * scheme, host and port. HttpPostClient posts to serviceUrl as given and can log in against
 * another server passed by the caller.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json.Serialization;
using System.Text.Unicode;

namespace Dashboard.Backend.BLL.Managers;

public class ProdManager : IProdService
{
    private readonly IHttpClientFactory _clientFactory;
    private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;
    private readonly ILogger<ProdManager> _logger;
    public ProdManager(IHttpClientFactory clientFactory, IRemoteServerSettingsProvider remoteServerSettingsProvider, ILogger<ProdManager> logger)
    {
        _clientFactory = clientFactory;
        _remoteServerSettingsProvider = remoteServerSettingsProvider;
        _logger = logger;
    }

    /// <summary>
    /// Shape of the login reply; only Data.Token is read by the methods below.
    /// </summary>
    public class LoginResponse
    {
        public bool Status { get; set; }

        public ResponseData Data { get; set; }
    }

    public class ResponseData
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// Accepts only a path that starts with one slash: an empty value, "api/x" or "//other/x"
    /// throws. The path is appended to nextServer as text. The result must keep the base scheme,
    /// host and port or it throws as well.
    /// </summary>
    private static Uri BuildNextServerUri(string nextServer, string serviceUrl)
    {
        if (string.IsNullOrEmpty(serviceUrl) || serviceUrl[0] != '/' || serviceUrl.StartsWith("//"))
        {
            throw new ArgumentException("Geçersiz servis adresi.", nameof(serviceUrl));
        }

        var baseUri = new Uri(nextServer, UriKind.Absolute);
        // Plain concatenation keeps any path prefix in nextServer, so a base ending in "/cms" plus
        // "/pages" targets "/cms/pages".
        var targetUri = new Uri(nextServer + serviceUrl, UriKind.Absolute);

        if (!string.Equals(targetUri.Scheme, baseUri.Scheme, StringComparison.OrdinalIgnoreCase) ||
            !string.Equals(targetUri.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase) ||
            targetUri.Port != baseUri.Port)
        {
            throw new ArgumentException("Servis adresi NextServer dışına çıkıyor.", nameof(serviceUrl));
        }

        return targetUri;
    }

    /// <summary>
    /// Returns the response body as a string whatever the status code. It returns null when the
    /// configured CMS username or password is blank.
    /// </summary>
    public string HttpGetClient(string serviceUrl, string userToken, string username = "", string password = "")
    {
        var settings = _remoteServerSettingsProvider.Get();

        var nextServer = settings.NextCmsUrl;

        if (string.IsNullOrWhiteSpace(settings.NextCmsUsername) ||
            string.IsNullOrWhiteSpace(settings.NextCmsPassword))
        {
            _logger.LogError("NextCMS kullanıcı bilgileri alınamadı");
            return null;
        }

        // Login body sent as JSON with an empty remember field.
        var content = new StringContent(JsonConvert.SerializeObject(new
        {
            username = settings.NextCmsUsername,
            password = settings.NextCmsPassword,
            remember = "",
        }), Encoding.UTF8, "application/json");

        using (var loginClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
        {
            // The caller's userToken argument is replaced by the token from this login.
            LoginResponse data = JsonConvert.DeserializeObject<LoginResponse>(loginClient.PostAsync(nextServer + "/auth/sync-login", content).Result.Content.ReadAsStringAsync().Result);
            userToken = data.Data.Token;
        }

        string result;
        using (var httpClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
        {
            // The Basic header is set first when both username and password are given. The Bearer
            // header below replaces it whenever the login token is non-blank.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                var byteArray = Encoding.ASCII.GetBytes($"{username}:{password}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            }
            if (!string.IsNullOrWhiteSpace(userToken))
            {
                httpClient.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
            }

            // BuildNextServerUri may throw ArgumentException here, after the login request has
            // already been sent.
            var targetUri = BuildNextServerUri(nextServer, serviceUrl);
            result = httpClient.GetAsync(targetUri).Result.Content.ReadAsStringAsync().Result;
        }

        return result;
    }
    /// <summary>
    /// Unlike the GET methods, this does not check for blank credentials before logging in. A
    /// non-empty prevCMSServer replaces the configured server for the login call only. It returns
    /// an empty string when the login yields a blank token.
    /// </summary>
    public string HttpPostClient(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "")
    {
        var result = string.Empty;
        var settings = _remoteServerSettingsProvider.Get();

        var nextServer = settings.NextCmsUrl;

        if (!string.IsNullOrEmpty(prevCMSServer))
        {
            nextServer = prevCMSServer;
        }

        var content = new StringContent(JsonConvert.SerializeObject(new
        {
            username = settings.NextCmsUsername,
            password = settings.NextCmsPassword,
            remember = "",
        }), Encoding.UTF8, "application/json");
        using (var loginClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
        {
            LoginResponse data = JsonConvert.DeserializeObject<LoginResponse>(loginClient.PostAsync(nextServer + "/auth/sync-login", content).Result.Content.ReadAsStringAsync().Result);

            userToken = data.Data.Token;
        }
        if (!string.IsNullOrWhiteSpace(userToken))
        {
            using (var httpClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                httpClient.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
                // serviceUrl must be an absolute URI here, since new Uri(serviceUrl) is used for
                // the base address and the post goes to serviceUrl itself.
                httpClient.BaseAddress = new Uri(serviceUrl);
                var requestContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                result = httpClient.PostAsync(serviceUrl, requestContent).Result.Content.ReadAsStringAsync().Result;
            }
        }
        return result;
    }

    /// <summary>
    /// Same login and header steps as HttpGetClient, but it returns the raw body bytes. It returns
    /// null for blank credentials or a non-success status code.
    /// </summary>
    public byte[] HttpGetClientBytes(string serviceUrl, string userToken, string username = "", string password = "")
    {
        var settings = _remoteServerSettingsProvider.Get();

        var nextServer = settings.NextCmsUrl;

        if (string.IsNullOrWhiteSpace(settings.NextCmsUsername) ||
            string.IsNullOrWhiteSpace(settings.NextCmsPassword))
        {
            _logger.LogError("NextCMS kullanıcı bilgileri alınamadı");
            return null;
        }

        var content = new StringContent(JsonConvert.SerializeObject(new
        {
            username = settings.NextCmsUsername,
            password = settings.NextCmsPassword,
            remember = "",
        }), Encoding.UTF8, "application/json");

        using (var loginClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
        {
            LoginResponse data = JsonConvert.DeserializeObject<LoginResponse>(loginClient.PostAsync(nextServer + "/auth/sync-login", content).Result.Content.ReadAsStringAsync().Result);
            userToken = data.Data.Token;
        }

        using (var httpClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
        {
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                var byteArray = Encoding.ASCII.GetBytes($"{username}:{password}");
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
            }
            if (!string.IsNullOrWhiteSpace(userToken))
            {
                httpClient.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
            }

            var targetUri = BuildNextServerUri(nextServer, serviceUrl);
            var response = httpClient.GetAsync(targetUri).Result;

            // Only a 2xx response yields bytes; any other status falls through to the final return
            // null.
            if (response.IsSuccessStatusCode)
            {
                // Raw byte array olarak döndür
                return response.Content.ReadAsByteArrayAsync().Result;
            }
        }

        return null;
    }

}
