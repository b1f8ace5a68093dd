/*
 * Reads, filters, adds, updates and deletes audit log entries, with both typed and untyped result
 * forms.
 */
using System.Linq.Expressions;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ILogManager
    {
        Task<GenericResponse<object>> GetByIdAsync(int id);
        GenericResponse<List<Log>> GetList(Expression<Func<Log, bool>> filter = null);
        Task<GenericResponse<object>> GetLogsAsync();
        /// <summary>
        /// Pages through logs by type and by a date range given as strings, and itemCount defaults
        /// to 30 per page while pageid and pcomid default to 0.
        /// </summary>
        Task<GenericResponse<object>> GetLogsWithFilter(int page, int type, string date, string dateEnd, int itemCount = 30, int pageid = 0, int pcomid = 0);
        GenericResponse<object> Add(Log _log);
        /// <summary>
        /// Records an entry from loose values instead of a Log object, and the old and new values
        /// are optional and default to null.
        /// </summary>
        void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, int _type, string _ipAddress, object oldvalue = null, object newvalue = null);
        GenericResponse<object> Update(Log _log);
        GenericResponse<object> Delete(Log _log);
    }
}
