/*
 * Declares access to Log entries: fetching by id, listing with an optional filter expression,
 * paged filtered queries, and adding, updating or deleting entries.
 */
using Dashboard.Backend.BLL.DTO.Response;
using System.Linq.Expressions;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ILogManager
    {
        Task<GenericResponse<object>> GetByIdAsync(int id);
        GenericResponse<List<Log>> GetList(Expression<Func<Log, bool>>? filter = null);
        Task<GenericResponse<object>> GetLogsAsync();
        /// <summary>
        /// Defaults to 30 items per page, and pageid and pcomid both default to 0.
        /// </summary>
        Task<GenericResponse<object>> GetLogsWithFilter(int page,int type,string date,string dateEnd, int itemCount =30, int pageid =0, int pcomid =0);
        GenericResponse<object> Add(Log _log);
        /// <summary>
        /// AddLog returns void, so callers get no success or failure result; the old and new values
        /// are optional.
        /// </summary>
        void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, int _type, string _ipAddress, object? oldvalue = null, object? newvalue = null);
        GenericResponse<object> Update(Log _log);
        GenericResponse<object> Delete(Log _log);
    }
}
