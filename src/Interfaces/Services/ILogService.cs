/*
 * Declares reading Log records singly, as a filtered list or as one page, and writing one log
 * entry.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ILogService
    {
        ServiceResult<Log>  GetById(int id);
        ServiceResult<List<Log>> GetList(Expression<Func<Log, bool>> filter = null);
        /// <summary>
        /// Returns a tuple of the page's items and the total count, so callers can work out how
        /// many pages exist.
        /// </summary>
        Task<(List<Log> items, int totalCount)> GetPagedListAsync(Expression<Func<Log, bool>> filter, int page, int itemCount);
        /// <summary>
        /// AddLog takes the old and new values as object, both optional, plus an optional nullable
        /// page id, and returns no result.
        /// </summary>
        void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, Enums.LogType _type, string _ipAddress, object oldvalue = null, object newvalue = null, int? pageID = default);
    }
}
