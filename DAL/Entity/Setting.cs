/*
 * Holds one named setting as text with int type, status and parent id; MailHelper reads its SMTP
 * values from SET_Value.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class Setting
    {
        [Key]
        public int SET_ID { get; set; }
        public string SET_Name { get; set; }
        public string SET_Value { get; set; }
        public int SET_Type { get; set; }
        public int SET_Status { get; set; }
        public int SET_ParentID { get; set; }
    }
}
