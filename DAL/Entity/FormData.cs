/*
 * One name-and-value row of FDT_FORMDATA, belonging to the form whose FRM_ID equals FDT_FormID.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class FormData
    {
        [Key]
        public int FDT_ID { get; set; }
        public int FDT_FormID { get; set; }
        public string FDT_Name { get; set; }
        public string FDT_Value { get; set; }
    }
}
