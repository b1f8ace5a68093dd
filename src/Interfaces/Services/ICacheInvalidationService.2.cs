namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>
    /// Clears page cache so that the next page load fetches fresh data.
    /// </summary>
    public interface ICacheInvalidationService
    {
        /// <summary>
        /// Clear cache for one page by slug / fullUrl.
        /// </summary>
        Task ClearPageAsync(string? pageSlug, string? pageFullUrl);
        /// <summary>
        /// Clear all public page cache.
        /// </summary>
        Task ClearAllAsync();
    }
}
