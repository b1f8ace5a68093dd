/*
 * Queues a cache clear for one page, identified by its slug and full URL.
 */
namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ICacheInvalidationQueue
    {
        void EnqueuePageClear(string pageSlug, string pageFullUrl);
    }
}
