/*
 * Exposes audit-log reads and writes as GenericResponse results by passing calls to ILogService or
 * straight to ILogRepository. Most of the logic is in GetLogsWithFilter. It parses a date range
 * and fetches one page of logs matching the type, date, value and source filters. It then converts
 * the logs to LogDto and fills each one with the user's email and the LogType description. All
 * users on a page are loaded in a single query.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Log;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;


namespace Dashboard.Backend.BLL.Managers
{
    public class LogManager : ILogManager
    {

        private readonly ILogService _logService;
        private readonly IUserService _userService;
        private readonly ILogRepository _logRepository;
        public LogManager(ILogService logService, IUserService userService, ILogRepository logRepository)
        {
            _logService = logService;
            _userService = userService;
            _logRepository = logRepository;
        }

        public GenericResponse<List<Log>> GetList(Expression<Func<Log, bool>> filter = null)
        {
            var result = _logService.GetList(filter);
            return new GenericResponse<List<Log>> { success = result.Success, message = result.Message, data = result.Data };
        }

        /// <summary>
        /// The type arrives as an int and is cast to LogType with no range check, so any integer is
        /// passed through to the service.
        /// </summary>
        public void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, int _type, string _ipAddress, object oldvalue = null, object newvalue = null)
        {
            _logService.AddLog(userid, _tableName, _recordType, _recordID, _status, (Enums.LogType)_type, _ipAddress, oldvalue, newvalue);
        }

        /// <summary>
        /// Add and Update always report success and return whatever the repository returns as data.
        /// Delete returns no data.
        /// </summary>
        public GenericResponse<object> Add(Log _log) => new GenericResponse<object> { success = true, data = _logRepository.Add(_log) };

        public GenericResponse<object> Update(Log _log) => new GenericResponse<object> { success = true, data = _logRepository.Update(_log) };

        public GenericResponse<object> Delete(Log _log)
        {
            _logRepository.Delete(_log);
            return new GenericResponse<object> { success = true };
        }

        /// <summary>
        /// Runs synchronously despite the async signature. The LogDto is built with true as its
        /// second argument, whereas GetLogsWithFilter passes false.
        /// </summary>
        public async Task<GenericResponse<object>> GetByIdAsync(int id)
        {
            GenericResponse<object> resp = new GenericResponse<object>();

            var result = _logService.GetById(id);
            if (result.Success)
            {
                LogDto dto = new LogDto(result.Data, true);

                resp.data = dto;
                resp.success = true;
                return resp;
            }

            resp.message = "Log getirilemedi";


            return resp;
        }

        public async Task<GenericResponse<object>> GetLogsAsync()
        {
            GenericResponse<object> resp = new GenericResponse<object>();
            // When the service fails, the response is returned without setting success or a
            // message.
            var result = _logService.GetList(null);


            if (result.Success)
            {
                resp.success = true;
                resp.data = result.Data;
                return resp;
            }

            return resp;

        }

        /// <summary>
        /// page and itemCount go straight to GetPagedListAsync. A value of zero for type, pcomid or
        /// pageid turns that filter off.
        /// </summary>
        public async Task<GenericResponse<object>> GetLogsWithFilter(int page, int type, string date, string dateEnd, int itemCount = 30, int pageid = 0, int pcomid = 0)
        {

            DateTime startDate;
            DateTime endDate;
            var res = new GenericResponse<object>();

            // Dates are read as day.month.year with one- or two-digit day and month, so "5.3"
            // followed by a four-digit year means the 5th day of the 3rd month. A missing or
            // unparseable start defaults to 90 days before now, and a missing end defaults to now.
            // A parsed end date has time 00:00, so the range stops at the start of that day.
            var localizedDateFormats = new[] { "dd.MM.yyyy", "dd.M.yyyy", "d.MM.yyyy", "d.M.yyyy" };
            if (!DateTime.TryParseExact(date, localizedDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out startDate))
                startDate = DateTime.Now.AddDays(-90);

            if (!DateTime.TryParseExact(dateEnd, localizedDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out endDate))
                endDate = DateTime.Now;

            // pcomid is converted to text once, outside the filter expression, and matched as a
            // substring of LOG_Value.
            var pcomidText = pcomid.ToString();
            var (result, totalCount) = await _logService.GetPagedListAsync(
                filter: log =>
                    (type == 0 || log.LOG_Type == type) &&
                    log.LOG_Date >= startDate &&
                    log.LOG_Date <= endDate &&
                    (pcomid == 0 || log.LOG_Value.Contains(pcomidText)) &&
                    (pageid == 0 || log.LOG_SourceID == pageid),
                page: page,
                itemCount: itemCount);

            // totalCount decides the outcome, not the page contents. A range with no matching logs
            // returns failure with an error message.
            if (totalCount > 0)
            {
                var dtoList = result
                    .Select(p => new LogDto(p, false))
                    .ToList();

                // Empty or non-numeric userIDs are dropped, and duplicates are collapsed so the
                // user query receives each ID once.
                var userIds = dtoList
                    .Select(d => int.TryParse(d.userID, out var id) ? (int?)id : null)
                    .Where(id => id.HasValue)
                    .Select(id => id.Value)
                    .Distinct()
                    .ToList();

                // The user query is skipped when no ID parsed. Otherwise one query loads every
                // user on the page, keyed by USR_ID for the lookups below.
                var userEmailById = userIds.Count == 0
                    ? new Dictionary<int, string>()
                    : _userService.GetList(u => userIds.Contains(u.USR_ID))
                        .ToDictionary(u => u.USR_ID, u => u.USR_Email);

                // Maps every LogType value to its description, so a stored type not defined in the
                // enum gets a null typeName.
                var logTypeNameByType = Enum.GetValues(typeof(Enums.LogType))
                    .Cast<Enums.LogType>()
                    .ToDictionary(x => (int)x, x => x.GetDescription());

                foreach (var d in dtoList)
                {
                    // A numeric userID with no matching user keeps whatever userName the LogDto
                    // constructor set.
                    if (string.IsNullOrEmpty(d.userID))
                    {
                        d.userName = "";
                    }
                    else if (int.TryParse(d.userID, out var uid) && userEmailById.TryGetValue(uid, out var mail))
                    {
                        d.userName = mail;
                    }

                    d.typeName = logTypeNameByType.TryGetValue(d.type, out var typeName) ? typeName : null;
                }
                // The page is returned with the total match count so callers can work out the
                // number of pages.
                res.data = new { data = dtoList, totalData = totalCount };
                res.success = true;
                return res;
            }

            res.success = false;
            res.message = "Loglar getirilirken bir hata oluştu.";
            return res;

        }
    }
}
