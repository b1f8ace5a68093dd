/*
 * Log entry shaped for display, built from a Log entity whose LOG_Value column holds JSON
 * describing the affected table, record, status and editor note.
 */
using Dashboard.Backend.DAL.Entity;
using System;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.DTO.Dashboard.Log;

public class LogDto
{
    public int id { set; get; }
    public string userID { set; get; }
    public string userName { set; get; }
    public string typeName { get; set; }
    public LogValue value { set; get; }
    public DateTime date { set; get; }
    public int type { set; get; }
    public string ipAddress { set; get; }
    public string oldvalue { set; get; }
    public string newvalue { set; get; }
    public string editorNote { set; get; }

    public LogDto() { }

    /// <summary>
    /// LOG_Value is deserialized into LogValue, and its editor note is lifted to the top level.
    /// userName and typeName are not filled here.
    /// </summary>
    public LogDto(global::Dashboard.Backend.DAL.Entity.Log _log, bool isDetail = false)
    {
        id          = _log.LOG_ID;
        userID      = _log.LOG_UserID;
        value       = JsonConvert.DeserializeObject<LogValue>(_log.LOG_Value);
        date        = _log.LOG_Date;
        type        = _log.LOG_Type;
        ipAddress   = _log.LOG_IpAddress;

        editorNote = value.editorNote;

        // Old and new values are only copied for detail views. In that mode an empty or null old
        // value becomes "{}", so oldvalue is never empty there.
        if (isDetail)
        {
            newvalue = _log.LOG_NewValue;
            if (!string.IsNullOrEmpty(_log.LOG_OldValue))
            {
                oldvalue = _log.LOG_OldValue;
            }
            else
            {
                oldvalue = "{}";
            }
        }
    }
}

/// <summary>
/// Shape of the JSON stored in LOG_Value; fields that are absent from the JSON keep their defaults.
/// </summary>
public class LogValue
{
    public string tableName { get; set; }
    public string recordType { get; set; }
    public int? recordID { get; set; }
    public bool status { get; set; }
    public string editorNote { get; set; }
}
