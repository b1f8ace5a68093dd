/*
 * Repository for Log entities that adds one paged read. The read filters, counts and then fetches
 * a single page newest first, so callers get both the page and the total for pagination.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Repositories
{
    public class LogRepository : GenericRepository<Log, DashboardContext>, ILogRepository
    {
        /// <summary>
        /// A null filter counts and pages every log row; the query is read-only through
        /// AsNoTracking.
        /// </summary>
        public async Task<(List<Log> Items, int TotalCount)> GetPagedListAsync(
            Expression<Func<Log, bool>>? filter,
            int skip,
            int take)
        {
            using var context = new DashboardContext();

            IQueryable<Log> query = context.LOG_LOG.AsNoTracking();

            if (filter is not null)
                query = query.Where(filter);

            // The count is taken before paging, so it covers every filtered row; at zero the
            // second query is skipped. A skip past the end still returns the full count with an
            // empty page.
            var totalCount = await query.CountAsync();
            if (totalCount == 0)
                return (new List<Log>(), 0);

            // Ordering by LOG_ID after LOG_Date keeps rows with equal dates in a fixed order
            // across pages. With 35 rows, skip 20 and take 10 return the 21st to 30th newest. The
            // projection fills only the listed columns and leaves every other property at its
            // default.
            var items = await query
                .OrderByDescending(l => l.LOG_Date)
                .ThenByDescending(l => l.LOG_ID)
                .Skip(skip)
                .Take(take)
                .Select(l => new Log
                {
                    LOG_ID = l.LOG_ID,
                    LOG_UserID = l.LOG_UserID,
                    LOG_Value = l.LOG_Value,
                    LOG_Type = l.LOG_Type,
                    LOG_SourceID = l.LOG_SourceID,
                    LOG_Date = l.LOG_Date,
                    LOG_IpAddress = l.LOG_IpAddress
                })
                .ToListAsync();

            return (items, totalCount);
        }
    }
}
