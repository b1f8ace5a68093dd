/*
 * Answers whether a requested URL maps to a known active page slug, using an in-memory cache of
 * slugs from the page service that lasts one day. CheckSitemap rebuilds the cache through
 * CacheSitemap whenever the entry is missing, empty or stamped with a different version, then
 * reads it back before matching.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Microsoft.Extensions.Caching.Memory;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Models;

namespace Dashboard.Backend.BLL.Services;

public class SitemapService : ISitemapService
{
    private readonly IMyMemoryCache _memoryCache;
    private readonly IPageService _pageService;
    private const string CacheKey = "siteMap";
    /// <summary>
    /// Stored with each cached entry; changing it makes every older entry fail the version check
    /// and be rebuilt on the next lookup.
    /// </summary>
    private const string Version = "1.0.0";

    public SitemapService(IMyMemoryCache memoryCache,IPageService pageService)
    {
        _memoryCache = memoryCache;
        _pageService = pageService;
    }

    public async Task<bool> CheckSitemap(string url)
    {
        var cachedSiteMap = _memoryCache.Get<SiteMapModel>(CacheKey);

        if (cachedSiteMap == null || cachedSiteMap.data == null || !cachedSiteMap.data.Any() || cachedSiteMap.version != Version)
        {
            CacheSitemap();
            cachedSiteMap = _memoryCache.Get<SiteMapModel>(CacheKey);
        }
        
        // manuel wordpress yönlendirmesi görseller için
        if (!string.IsNullOrEmpty(url) && url.Contains("uploads")) return true;
        
        // Only the last path segment before any query string is compared, so "blog/my-post?x=1"
        // becomes "my-post", and an empty URL maps to "anasayfa".
        if (string.IsNullOrEmpty(url))
            url = "anasayfa";
        else
            url = url.Split('/').LastOrDefault()?.Split('?').FirstOrDefault();
        
        var result = cachedSiteMap.data.Contains(url);
        return result;
    }

    public void CacheSitemap()
    {
        var pages = _pageService.GetActivePagesSlug();

        var siteMapData = new SiteMapModel
        {
            data = pages.ToList(),
            version = Version
        };
        
        _memoryCache.Set(CacheKey, siteMapData, new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1),
        });
    }
    
}
