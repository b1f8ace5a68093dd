namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>
    /// Queue for page cache invalidation (clear cache by slug).
    /// </summary>
    public interface ICacheInvalidationQueue
    {
        /// <summary>
        /// Either argument may be null; callers queue the clear instead of waiting for it to
        /// finish.
        /// </summary>
        void EnqueuePageClear(string? pageSlug, string? pageFullUrl);
    }
}
