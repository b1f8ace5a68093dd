/*
 * Decides whether a request URL maps to an active page slug, using a list of slugs cached under
 * one key. CheckSitemap rebuilds the cache through CacheSitemap when the entry is missing, empty
 * or stamped with a different Version, then reads it back and matches the URL's last path segment
 * against it. CacheSitemap stores the page service's active slugs with a one-day absolute expiry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Models;
using Microsoft.AspNetCore.Http;

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Caching.Distributed;


namespace Dashboard.Backend.BLL.Services
{
    public class SitemapService:ISitemapService
    {

        private readonly IPageService _pageService;
        private readonly IMyMemoryCache _memoryCache;
        private const string CacheKey = "siteMap";
        /// <summary>
        /// Each cached model carries this value, and CheckSitemap rebuilds any entry whose version
        /// differs from it.
        /// </summary>
        private const string Version = "1.0.0"; // yapılan değişikliklerde versiyon arttırılmalı

        public SitemapService(IMyMemoryCache memoryCache, IPageService pageService)
        {
            _memoryCache = memoryCache;
            _pageService = pageService;
        }


        public async Task<bool> CheckSitemap(string url)
        {

            var siteMap = _memoryCache.Get<SiteMapModel>(CacheKey);
            if (siteMap is null || siteMap.data is null || !siteMap.data.Any() || siteMap.version!= Version)
            {
                 this.CacheSitemap();
                 siteMap = _memoryCache.Get<SiteMapModel>(CacheKey);
            }

            // Any URL containing "uploads" anywhere is accepted without consulting the slug list.
            if (!string.IsNullOrEmpty(url) && (url.Contains("uploads")))
            {
                return true;
            }
            if (string.IsNullOrEmpty(url))
            {
                // A null or empty URL is looked up under this fixed slug.
                url = "anasayfa";
            }
            else
            {
                // url'nin sonundaki slug'ı al (genellikle son segment)
                // Örnek: /pages/haber -> haber
                // Örnek: /haber -> haber
                url = url.Split('/').LastOrDefault()?.Split('?').FirstOrDefault();
            } 

            // The query string is dropped before matching, so /pages/haber?x=1 gives haber; a
            // trailing slash, as in /haber/, leaves an empty last segment, which matches only if
            // an empty slug was cached.
            return siteMap.data.Contains(url);
        }

        public void CacheSitemap()
        {
            var slugs = _pageService.GetActivePagesSlug();

            var siteMap = new SiteMapModel { data=slugs.ToList(), version=Version };

            _memoryCache.Set(CacheKey, siteMap, new MemoryCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromDays(1)
            });
        }
    }
}
