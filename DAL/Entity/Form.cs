/*
 * A row of FRM_FORM with a title, date, type and status. FormDatas starts as an empty list rather
 * than null, so a form read without its data can still be enumerated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class Form
    {
        [Key]
        public int FRM_ID { get; set; }
        public string FRM_Title { get; set; }
        public DateTime FRM_Date { get; set; }
        public int FRM_Type { get; set; }
        public int FRM_Status { get; set; }

        /// <summary>
        /// Rows whose FDT_FormID is FRM_ID, filled by the caller.
        /// </summary>
        [NotMapped]
        public List<FormData> FormDatas { get; set; } = new List<FormData>();
    }
}
