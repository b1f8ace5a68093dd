/*
 * Declares an async sitemap check for a URL and a synchronous sitemap caching call.
 */
namespace Dashboard.Backend.BLL.Services;

public interface ISitemapService
{
    Task<bool> CheckSitemap(string url);
    void CacheSitemap();
}
