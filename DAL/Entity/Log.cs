/*
 * A row of LOG_LOG recording a typed event: the user id kept as text, an optional source id, the
 * date, the IP address, and the value, old and new texts.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class Log
    {
        [Key]
        public int LOG_ID { get; set; }
        public string LOG_UserID { get; set; }
        public string LOG_Value { get; set; }
        /// <summary>
        /// An <see cref="Enums.Enums.LogType"/> value.
        /// </summary>
        public int LOG_Type { get; set; }
        public int? LOG_SourceID { get; set; }
        public DateTime LOG_Date { get; set; }
        public string LOG_IpAddress { get; set; }
        public string LOG_OldValue { get; set; }
        public string LOG_NewValue { get; set; }
    }
}
