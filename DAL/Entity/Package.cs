using System;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class Package
    {
        [Key]
        public int PACK_ID { get; set; }
        /// <summary>
        /// 1 page, 2 menu, 3 file, 4 setting, 5 page component, 6 container, 7 page ordering.
        /// </summary>
        public int PACK_Type { get; set; }
        public int PACK_Status { get; set; }
        public int PACK_UserID { get; set; }
        public DateTime PACK_CreateDate { get; set; }
        public DateTime? PACK_ApproveDate { get; set; }
        public string PACK_Note { get; set; }
        /// <summary>
        /// JSON snapshot of the packaged item.
        /// </summary>
        public string PACK_Object { get; set; }
        public int? PACK_PageID { get; set; }
        public int? PACK_MenuID { get; set; }
        public int? PACK_FileID { get; set; }
        public int? PACK_SettingID { get; set; }
        public int? PACK_PcomID { get; set; }
        public int? PACK_ContainerID { get; set; }
    }
}
