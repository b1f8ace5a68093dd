/*
 * Clears the cache either for one page, identified by slug and full URL, or for everything.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ICacheInvalidationService
    {
        Task ClearPageAsync(string pageSlug, string pageFullUrl);
        Task ClearAllAsync();
    }
}
