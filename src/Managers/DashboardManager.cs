/*
 * Returns page counts for the dashboard: active pages (status above 0), passive pages (status
 * below 0), active Turkish and English pages, and their total. The result is cached in memory
 * under a single key for one hour. On a cache hit it is returned without querying pages; on a miss
 * the pages are loaded with two predicates, counted, and the new object is cached.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.Extensions.Caching.Memory;
namespace Dashboard.Backend.BLL.Managers
{
    public class DashboardManager : IDashboardManager
    {
        private readonly IPageService _pageService;
        private readonly IMyMemoryCache _memoryCache;
        /// <summary>
        /// The lock is static, so it is shared across instances, but it guards only the Set call.
        /// Two requests that miss the cache at the same time both query the pages and both write
        /// the entry.
        /// </summary>
        private static readonly object _locker = new();

        public DashboardManager(IPageService pageService, IMyMemoryCache memoryCache)
        {
            _pageService = pageService;
            _memoryCache = memoryCache;
        }

        public async Task<GenericResponse<object>> GetDashboardInfos()
        {
            var returnValue = new GenericResponse<object>();

            if (_memoryCache.TryGet<object>("dashboard_infos", out var cache))
            {
                returnValue.data = cache;
                returnValue.success = true;
                return returnValue;
            }

            // Pages with status 0 match neither predicate, so they appear in no count.
            var activePages = _pageService.GetPageListWithPredicate(x => x.PAG_Status > 0);
            var passivePages = _pageService.GetPageListWithPredicate(x => x.PAG_Status < 0);

            var activeTrPages = activePages.Data.Where(t => t.PAG_Lang == "tr").ToList();
            var activeEnPages = activePages.Data.Where(t => t.PAG_Lang == "en").ToList();

            returnValue.success = true;
            returnValue.data = new
            {
                activePagesCount = activePages.Data.Count,
                passivePagesCount = passivePages.Data.Count,
                activeTrPagesCount = activeTrPages.Count,
                activeEnPagesCount = activeEnPages.Count,
                totalPagesCount = activePages.Data.Count + passivePages.Data.Count
            };


            lock (_locker)
            {
                // The entry expires one hour after it is written, so counts can trail page changes
                // by up to an hour.
                _memoryCache.Set<object>("dashboard_infos", returnValue.data,
                    new MemoryCacheEntryOptions
                    {
                        AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
                    });
            }


            return returnValue;
        }
    }
}
