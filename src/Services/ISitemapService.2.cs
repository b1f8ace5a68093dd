/*
 * Checks a sitemap for a URL asynchronously and caches the sitemap.
 */
namespace Dashboard.Backend.BLL.Services;

public interface ISitemapService
{
    Task<bool> CheckSitemap(string url);
    void CacheSitemap();
}
