/*
 * Each row links one role id to one permission id from the permission catalogue.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class RolePermission
    {
        [Key]
        public int ROLE_ID { get; set; }
        public int ROLE_RoleId { get; set; }
        public int ROLE_PermissionId { get; set; }
    }
}
