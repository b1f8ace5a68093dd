/*
 * Adds a filtered and paged read to the generic log repository.
 */
using System.Linq.Expressions;
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface ILogRepository : IRepository<Log>
    {
        /// <summary>
        /// Returns one slice of the entries together with the total number that match the filter;
        /// for example, skip 60 and take 30 give the third page of 30.
        /// </summary>
        Task<(List<Log> Items, int TotalCount)> GetPagedListAsync(
            Expression<Func<Log, bool>> filter,
            int skip,
            int take);
    }
}
