/*
 * Each row links one user id directly to one permission id.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class UserPermission
    {
        [Key]
        public int UPR_ID { get; set; }
        public int UPR_UserID { get; set; }
        public int UPR_PermissionId { get; set; }
    }
}
