// Stand-in: the settings of the app that replaces the back end's outside servers (next CMS,
// front-end cache, reCAPTCHA siteverify, SMTP), read from its own "StandIn" configuration section.
namespace Dashboard.Backend.StandIn;

public sealed class StandInSettings
{
    /// <summary>StandIn:NextCms:Username, the back end's nextCmsUsername.</summary>
    public string NextCmsUsername { get; init; }
    /// <summary>StandIn:NextCms:Password, the back end's nextCmsPassword.</summary>
    public string NextCmsPassword { get; init; }
    /// <summary>StandIn:Cache:Token, the back end's BaseConfig:CacheToken.</summary>
    public string CacheToken { get; init; }
    /// <summary>StandIn:Cache:FeSecret, the back end's BaseConfig:feCacheClearKey.</summary>
    public string FeCacheSecret { get; init; }
    /// <summary>StandIn:Cache:BasicUsername, the back end's BaseConfig:CacheBasicAuthUsername.</summary>
    public string CacheBasicUsername { get; init; }
    /// <summary>StandIn:Cache:BasicPassword, the back end's BaseConfig:CacheBasicAuthPassword.</summary>
    public string CacheBasicPassword { get; init; }
    /// <summary>StandIn:Captcha:Secret, the back end's GoogleCaptcha:SecretKey.</summary>
    public string CaptchaSecret { get; init; }
    /// <summary>StandIn:Smtp:Port; 0 or absent picks a free port (see StandInStore.SmtpPort).</summary>
    public int SmtpPort { get; init; }

    public static StandInSettings From(IConfiguration configuration)
    {
        string Required(string key)
        {
            var value = configuration[key];
            if (string.IsNullOrEmpty(value))
                throw new InvalidOperationException($"Stand-in setting '{key}' is not set (see stubs/StandIn/appsettings.json).");
            return value;
        }

        var portText = configuration["StandIn:Smtp:Port"];
        var port = 0;
        if (!string.IsNullOrWhiteSpace(portText) && (!int.TryParse(portText, out port) || port < 0 || port > 65535))
            throw new InvalidOperationException($"Stand-in setting 'StandIn:Smtp:Port' is not a port: '{portText}'.");

        return new StandInSettings
        {
            NextCmsUsername = Required("StandIn:NextCms:Username"),
            NextCmsPassword = Required("StandIn:NextCms:Password"),
            CacheToken = Required("StandIn:Cache:Token"),
            FeCacheSecret = Required("StandIn:Cache:FeSecret"),
            CacheBasicUsername = Required("StandIn:Cache:BasicUsername"),
            CacheBasicPassword = Required("StandIn:Cache:BasicPassword"),
            CaptchaSecret = Required("StandIn:Captcha:Secret"),
            SmtpPort = port
        };
    }
}
