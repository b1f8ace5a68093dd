/*
 * Builds audit records and reads them back. AddLog stamps user, local time, IP address, type and
 * source page, and stores old and new values as indented JSON that skips reference loops. It packs
 * table, record type, record id, status and an editor note into a separate JSON value, then hands
 * the row to the repository. The read methods return ServiceResult wrappers with Success false
 * when nothing matches, and the paged read clamps its arguments before turning a page number into
 * a row offset.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Log;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services
{
    public class LogService : ILogService
    {
        private readonly ILogRepository _logRepository;

        public LogService(ILogRepository logRepository)
        {
            _logRepository = logRepository;
        }

        public void AddLog(string userid, string _tableName, string _recordType, int? _recordID, bool _status, Enums.LogType _type, string _ipAddress, object? oldvalue = null, object? newvalue = null, int ? pageID = null)
        {
            var log = new Log();
            log.LOG_UserID = userid;
            log.LOG_Date = DateTime.Now;
            log.LOG_IpAddress = _ipAddress;
            log.LOG_Type = (int)_type;


            log.LOG_SourceID = pageID ;

            if (oldvalue != null)
            {
                try
                {
                    log.LOG_OldValue = JsonConvert.SerializeObject(oldvalue, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                }
                catch
                {
                    // If the old value cannot be serialized, the record is still written, with an
                    // empty JSON object in its place.
                    log.LOG_OldValue = ("{}");
                }
            }
            else
            {
                // A missing old value is also stored as "{}", so LOG_OldValue is always set here;
                // LOG_NewValue stays unset when newvalue is null.
                log.LOG_OldValue = ("{}");
            }

            if (newvalue != null)
            {
                log.LOG_NewValue = JsonConvert.SerializeObject(newvalue, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }

            var logValue = new LogValue();
            logValue.tableName = _tableName;
            logValue.recordType = _recordType;
            logValue.recordID = _recordID;
            logValue.status = _status;

            if (newvalue != null && _type == Enums.LogType.ContentStatusUpdate)
            {
                // Only for content status updates, the note is read by reflection from a property
                // named exactly editorNote on newvalue, so the passed object must carry it. A null
                // note stays null, and every other case stores an empty string.
                logValue.editorNote = newvalue.GetType().GetProperty("editorNote").GetValue(newvalue, null)?.ToString();
            }
            else
            {
                logValue.editorNote = "";
            }

            log.LOG_Value = JsonConvert.SerializeObject(logValue, Formatting.Indented, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });

            _logRepository.Add(log);
        }

        public ServiceResult<Log> GetById(int id)
        {
            var log = _logRepository.Get(t => t.LOG_ID == id);

            if (log != null)
            {
                return new ServiceResult<Log>
                {
                    Data = log,
                    Success = true
                };
            }
            else
            {
                return new ServiceResult<Log>
                {
                    Success = false,
                    Message = "Log not found"
                };
            }
        }

        public ServiceResult<List<Log>> GetList(Expression<Func<Log, bool>> filter = null)
        {
            var logs = _logRepository.GetList(filter).ToList();

            if (logs.Any())
            {
                return new ServiceResult<List<Log>>
                {
                    Data = logs,
                    Success = true
                };
            }
            else
            {
                // An empty result is reported as a failure with null Data, so callers must check
                // Success before using the list.
                return new ServiceResult<List<Log>>
                {
                    Data = null,
                    Success = false,
                    Message = "No logs found."
                };
            }
        }

        public Task<(List<Log> items, int totalCount)> GetPagedListAsync(Expression<Func<Log, bool>> filter, int page, int itemCount)
        {
            // Invalid arguments are corrected rather than rejected: page 0 becomes 1 and itemCount
            // 0 becomes 30.
            if (page < 1) page = 1;
            if (itemCount < 1) itemCount = 30;

            // The page number becomes a skip count: page 3 with 20 items skips 40 rows and takes
            // the next 20.
            return _logRepository.GetPagedListAsync(filter, (page - 1) * itemCount, itemCount);
        }
    }
}
