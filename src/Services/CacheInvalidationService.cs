/*
 * Sends cache-clear requests to base URLs listed in configuration. ClearPageAsync calls two target
 * lists at once and ClearAllAsync calls one, both through CallTargetsAsync. CallTargetsAsync
 * builds one HttpClient for the call and sends to every listed base URL in parallel. CallOneAsync
 * logs each outcome and swallows its exceptions, so HTTP failures show up only in the log.
 */
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Services;

/// <summary>
/// Sayfa yayını/silinmesi sonrası hem legacy ana sitenin hem de
/// 'DashboardCMS.NET' sitelerinin cache'lerini boşaltır.
/// "Basit" bir HTTP çağrısıdır; başarısız olursa sadece log atılır, asla fırlatılmaz.
/// </summary>
public class CacheInvalidationService : ICacheInvalidationService
{
    private readonly IConfiguration _configuration;
    private readonly ILogger<CacheInvalidationService> _logger;

    public CacheInvalidationService(
        IConfiguration configuration,
        ILogger<CacheInvalidationService> logger)
    {
        _configuration = configuration;
        _logger = logger;
    }

    /// <summary>
    /// Both secrets are read from configuration on every use and placed into the query strings
    /// built below.
    /// </summary>
    private string Token => _configuration["BaseConfig:CacheToken"]!;
    private string FeKey => _configuration["BaseConfig:feCacheClearKey"]!;

    /// <summary>
    /// A missing or unparsable value counts as on. Only a value that bool.TryParse reads as false,
    /// such as false or False, turns sending off; no or 0 leave it on.
    /// </summary>
    private bool Enabled
    {
        get
        {
            // Okunamayan / eksik değer => açık kabul (env'de KAPALI denmediği sürece)
            return !bool.TryParse(_configuration["BaseConfig:CacheInvalidationEnabled"], out var enabled) || enabled;
        }
    }

    private TimeSpan Timeout
    {
        get
        {
            // Missing, non-numeric, zero or negative values fall back to 5 seconds, e.g. 12 gives
            // 12 s and 0 gives 5 s.
            if (int.TryParse(_configuration["BaseConfig:CacheInvalidationTimeoutSeconds"], out var seconds) && seconds > 0)
            {
                return TimeSpan.FromSeconds(seconds);
            }
            return TimeSpan.FromSeconds(5);
        }
    }

    public Task ClearPageAsync(string pageSlug, string pageFullUrl)
    {
        // 2 çağrı eşzamanlı tetikleniyor, hepsinin bitmesi bekleniyor
        var tasks = new[]
        {
            // legacy ana site
            CallTargetsAsync(
                "BaseConfig:CacheClearUrl",
                baseUrl => $"{baseUrl}/cache/clear-page-cache?token={Token}&url={Uri.EscapeDataString(pageSlug ?? string.Empty)}",
                HttpMethod.Get,
                $"clear-page({pageSlug})"),

            // DashboardCMS.NET
            CallTargetsAsync(
                "BaseConfig:CacheClearFEUrl",
                baseUrl => $"{baseUrl}/api/clear-cache?type={Uri.EscapeDataString(pageFullUrl ?? string.Empty)}&secret={FeKey}",
                HttpMethod.Post,
                $"fe-clear-page({pageFullUrl})")
        };

        // Neither task faults, so the combined task completes once the slower target list has
        // finished.
        return Task.WhenAll(tasks);
    }

    /// <summary>
    /// Only the legacy site list is called; the FE list has no clear-all request here.
    /// </summary>
    public Task ClearAllAsync()
    {
        return CallTargetsAsync(
            "BaseConfig:CacheClearUrl",
            baseUrl => $"{baseUrl}/cache/clear?token={Token}",
            HttpMethod.Get,
            "clear-all");
    }

    /// <summary>
    /// Splits a comma-separated list and strips spaces and trailing slashes, so " a/ ,, b " yields
    /// a and b. A missing or blank key yields an empty list.
    /// </summary>
    private List<string> Targets(string configKey)
    {
        var raw = _configuration[configKey];
        if (string.IsNullOrWhiteSpace(raw))
        {
            return new List<string>();
        }
        return raw.Split(',', StringSplitOptions.RemoveEmptyEntries)
                  .Select(s => s.Trim().TrimEnd('/'))
                  .Where(s => s.Length > 0)
                  .ToList();
    }

    private async Task CallTargetsAsync(
        string configKey,
        Func<string, string> urlBuilder,
        HttpMethod method,
        string label)
    {
        // This check comes before reading targets, so a disabled service returns without logging
        // anything.
        if (!Enabled)
        {
            return;
        }

        var targets = Targets(configKey);
        if (targets.Count == 0)
        {
            _logger.LogWarning("Cache temizleme ({Label}): {ConfigKey} boş, atlanıyor.", label, configKey);
            return;
        }

        // The client lives only for this call and is disposed after every target has answered,
        // failed or timed out.
        using var handler = new HttpClientHandler();
        using var client = new HttpClient(handler) { Timeout = Timeout };

        // urlBuilder runs once per base URL, so each target gets its own full request URL.
        var calls = targets.Select(baseUrl => CallOneAsync(client, baseUrl, urlBuilder(baseUrl), method, label));
        await Task.WhenAll(calls);
    }

    private async Task CallOneAsync(HttpClient client, string baseUrl, string url, HttpMethod method, string label)
    {
        try
        {
            HttpResponseMessage response = method == HttpMethod.Post
                ? await client.PostAsync(url, null)
                : await client.GetAsync(url);

            // Anonim isteklere izin verilmiyorsa (401) Basic Auth ile tekrar dene
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && method == HttpMethod.Get)
            {
                // The first response is disposed before the retry replaces it. Only GET gets this
                // retry, so a 401 to a POST falls through to the warning below.
                response.Dispose();
                response = await BasicAuthHelper.SendWithBasicAuthAsync(_configuration, client, url);
            }

            if (response.IsSuccessStatusCode)
            {
                _logger.LogInformation("Cache temizlendi ({Label}) -> {BaseUrl}", label, baseUrl);
            }
            else
            {
                _logger.LogWarning("Cache temizleme HTTP {Code} ({Label}) -> {BaseUrl}", (int)response.StatusCode, label, baseUrl);
            }
            response.Dispose();
        }
        catch (Exception ex)
        {
            // Timeouts and connection errors land here, so one failing target never stops the
            // others in Task.WhenAll.
            _logger.LogError(ex, "Cache temizleme başarısız ({Label}) -> {BaseUrl}", label, baseUrl);
        }
    }
}
