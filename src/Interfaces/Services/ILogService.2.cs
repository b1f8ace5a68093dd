/*
 * Contract for reading Log entries by id or optional filter and for writing new ones.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ILogService
    {
        ServiceResult<Log> GetById(int id);
        ServiceResult<List<Log>> GetList(Expression<Func<Log, bool>> filter = null);
        /// <summary>
        /// Returns nothing; the record id and page id are nullable, and the old and new values are
        /// untyped objects that callers may omit.
        /// </summary>
        void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, Enums.LogType _type, string _ipAddress, object oldvalue = null, object newvalue = null, int? pageID = null);
    }
}
