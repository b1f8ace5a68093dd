/*
 * A row of FL_FILE: a named, linked file under the type FL_TypeID, with an optional order. The
 * unstored fields carry display data that is never saved.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class File
    {
        [Key]
        public int FL_ID { get; set; }
        public string FL_Name { get; set; }
        public string FL_Slug { get; set; }
        public string FL_Link { get; set; }
        public DateTime FL_Date { get; set; }
        public int FL_Status { get; set; }
        public int FL_TypeID { get; set; }
        public int? FL_Order { get; set; }

        /// <summary>
        /// The type of FL_TypeID, set by the caller from the type list.
        /// </summary>
        [NotMapped]
        public FileType FileType { get; set; }
        /// <summary>
        /// These are not stored; they stay zero, false or null unless the caller sets them.
        /// </summary>
        [NotMapped]
        public string TypeName { get; set; }
        [NotMapped]
        public long FileSize { get; set; }
        [NotMapped]
        public int height { get; set; }
        [NotMapped]
        public int width { get; set; }
        [NotMapped]
        public bool isImage { get; set; }
    }
}
