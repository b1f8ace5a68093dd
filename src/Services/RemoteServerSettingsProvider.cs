/*
 * Builds the remote server connection settings on demand. It reads every stored setting through
 * ISettingService and falls back to the appsettings BaseConfig section for the next server address
 * and credentials. Nothing is cached, so each Get call fetches the full setting list again.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Backend.BLL.Services
{
    public class RemoteServerSettingsProvider : IRemoteServerSettingsProvider
    {
        private readonly ISettingService _settingService;
        private readonly BaseConfig _baseConfig;

        public RemoteServerSettingsProvider(ISettingService settingService, IConfiguration configuration)
        {
            _settingService = settingService;
            // A missing BaseConfig section becomes an empty BaseConfig, so the fallback reads
            // below never dereference null.
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>() ?? new BaseConfig();
        }

        public RemoteServerSettings Get()
        {
            // A null result or null Data is treated as no stored settings, which leaves only the
            // fallbacks.
            var all = _settingService.GetList().GetAwaiter().GetResult()?.Data ?? new List<Setting>();

            return new RemoteServerSettings
            {
                NextCmsUrl = Find("nextCmsUrl", _baseConfig.NextServer),
                NextCmsUsername = Find("nextCmsUsername", _baseConfig.UploadPathUsername),
                NextCmsPassword = Find("nextCmsPassword", _baseConfig.UploadPathPassword),
                PrevServerUrl = Find("prevServerUrl", _baseConfig.PrevServer),
                PrevServerUsername = Find("prevServerUsername"),
                PrevServerPassword = Find("prevServerPassword")
            };

            // Ayar (DB) önceliklidir; boşsa appsettings BaseConfig'e, o da yoksa "" döner.
            string Find(string name, string fallback = null)
            {
                // Names are compared trimmed and case-insensitively, so " NextCmsUrl " matches
                // "nextCmsUrl". With duplicates the first match wins, and a whitespace-only value
                // counts as empty and falls through to the fallback.
                var value = all.FirstOrDefault(s => string.Equals(s.SET_Name?.Trim(), name, System.StringComparison.OrdinalIgnoreCase))?.SET_Value?.Trim();
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
                return fallback?.Trim() ?? "";
            }
        }
    }
}
