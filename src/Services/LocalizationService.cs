/*
 * Resolves interface message keys to text for a language. The first time a language is used, its
 * JSON file is loaded from a configured folder and the resulting dictionary is kept in the shared
 * cache for one day. GetMessage drives the flow and calls LoadMessages only on a cache miss.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Dashboard.Backend.BLL.Services
{
    public class LocalizationService : ILocalizationService
    {
        private readonly IConfiguration _configuration;
        private readonly ILogger<LocalizationService> _logger;
        private readonly IMyMemoryCache _cache;
        private const string CACHE_KEY_PREFIX = "Messages_";

        public LocalizationService(IMyMemoryCache cache, IConfiguration configuration, ILogger<LocalizationService> logger)
        {
            _cache = cache;
            _configuration = configuration;
            _logger = logger;
        }

        public string GetMessage(string key, string lang = "tr")
        {
            // With the prefix, language "en" is cached under "Messages_en", so each language has
            // its own entry.
            var cacheKey = string.Concat(CACHE_KEY_PREFIX, lang);

            if (!_cache.TryGet(cacheKey, out Dictionary<string, string> messages))
            {
                messages = LoadMessages(lang);

                // An empty dictionary, as returned for a missing file, is not cached, so the file
                // is looked for again on every call until it exists.
                if (messages.Any())
                {
                    _cache.Set(cacheKey, messages, new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
                    });
                }
            }

            // An unknown key falls back to the key itself, so a missing translation shows the key
            // instead of failing.
            return messages.TryGetValue(key, out var value) ? value : key;
        }


        private Dictionary<string, string> LoadMessages(string language)
        {
            var filePath = Path.Combine(_configuration.GetValue<string>("GeneralSettings:LocalizationFilePath"), language + ".json");

            if (!File.Exists(filePath))
            {
                _logger.LogError("Error in LocalizationService/LoadMessages | Error -> Çeviri dosyası bulunamadı");
                return new Dictionary<string, string>();
            }
            else
            {
                var jsonContent = File.ReadAllText(filePath);

                // The file must hold a JSON array of objects with string values. All objects are
                // merged into one dictionary, and a key repeated in two objects makes ToDictionary
                // throw.
                return JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(jsonContent)
                    .SelectMany(dict => dict)
                    .ToDictionary(pair => pair.Key, pair => pair.Value);
            }
        }
    }
}
