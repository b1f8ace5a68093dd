/*
 * Reads audit log entries for display. One method returns a single entry built with the detail
 * flag set. Another returns the whole list. The filtered method narrows entries by type, date
 * range, source id and a value substring, then sorts and pages the result. It also fills in each
 * entry's user email and a readable description of the log type.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Log;
using Dashboard.Backend.BLL.DTO.Request.Log;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;

namespace Dashboard.Backend.BLL.Managers
{
    public class LogManager : ILogManager
    {
        private readonly ILogService _logService;
        private readonly IUserService _userService;
        public LogManager(ILogService logService, IUserService userService)
        {
            _logService = logService;
            _userService = userService;
        }

        /// <summary>
        /// Builds the DTO with the flag set to true, while the list methods pass false. On failure
        /// it sets only a message.
        /// </summary>
        public async Task<GenericResponse<object>> GetByIdAsync(int id)
        {
            var response = new GenericResponse<object>();
            var log = _logService.GetById(id);
            if (log.Success)
            {
                var logdto = new LogDto(log.Data, true);
                response.data = logdto;
                response.success = true;
                return response;
            }
            response.message = "Log getirilemedi";
            return response;
        }

        /// <summary>
        /// The DTO projection runs before Success is checked, so logs.Data must not be null. The
        /// response carries the service's entity list.
        /// </summary>
        public GenericResponse<object> GetLogsAsync()
        {
            var response = new GenericResponse<object>();
            var logs = _logService.GetList();
            var logDtos = logs.Data.Select(p => new LogDto(p, false)).ToList();
            if (logs.Success)
            {
                response.success = true;
                response.data = logs.Data;
                return response;
            }
            return response;
        }

        public async Task<GenericResponse<object>> GetLogsWithFilter(int page, int type, string date, string dateEnd, int itemCount = 30, int pageid = 0, int pcomid = 0)
        {
            var response = new GenericResponse<object>();
            // The accepted formats are dot-separated, with the day and month written with or
            // without a leading zero and a four-digit year. A missing or unparseable start falls
            // back to 90 days ago, and a missing or unparseable end falls back to now.
            var formats = new[] { "dd.MM.yyyy", "dd.M.yyyy", "d.MM.yyyy", "d.M.yyyy" };

            if (!DateTime.TryParseExact(date, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime startDate))
                startDate = DateTime.Now.AddDays(-90);

            if (!DateTime.TryParseExact(dateEnd, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime endDate))
                endDate = DateTime.Now;

            var filteredData = new List<LogDto>();
            // A value of 0 switches off the type, pcomid or pageid filter. pcomid is matched as a
            // substring of LOG_Value, so 5 also matches a value that contains 15.
            var logs = _logService.GetList(log =>
                (type == 0 || log.LOG_Type == type) &&
                log.LOG_Date >= startDate && log.LOG_Date <= endDate &&
                (pcomid == 0 || log.LOG_Value.Contains(pcomid.ToString())) &&
                (pageid == 0 || log.LOG_SourceID == pageid) 
            );

            if (logs.Success)
            {
                var totalItems = (float)logs.Data.Count();
                var totalPages = Math.Ceiling(totalItems / itemCount);

                // Pages are 1-based. With page 3 and 30 items per page, the newest-first list
                // skips 60 entries and takes 30.
                filteredData = logs.Data.OrderByDescending(p => p.LOG_Date).Skip((page - 1) * itemCount).Take(itemCount).ToList().Select(p => new LogDto(p, false)).ToList();

                foreach (var item in filteredData)
                {
                    if (!string.IsNullOrEmpty(item.userID))
                    {
                        // userID must be numeric, because int.Parse throws otherwise. The display
                        // name is the user's email address.
                        var user = _userService.GetById(int.Parse(item.userID));
                        if (user.Success)
                            item.userName = user.Data.USR_Email;
                    }
                    else
                    {
                        item.userName = "";
                    }

                    var logTypes = Enum.GetValues(typeof(LogType))
                        .Cast<LogType>()
                        .Select(x => new PermissionDto
                        {
                            Id = (int)x,
                            Key = x.ToString(),
                            Description = x.GetDescription()
                        })
                        .ToList();

                    // The enum table is rebuilt for every item. A log type value that is not in
                    // the enum would leave FirstOrDefault returning null.
                    item.typeName = logTypes.FirstOrDefault(t => t.Id == item.type).Description;
                }

                // TotalCount is the number of entries that passed the filter, not the size of the
                // current page.
                response.data = new { Items = filteredData, TotalCount = logs.Data.Count() };
                response.success = true;
                return response;
            }

            response.success = false;
            response.message = "Loglar getirilirken bir hata oluştu.";
            return response;
        }
    }
}
