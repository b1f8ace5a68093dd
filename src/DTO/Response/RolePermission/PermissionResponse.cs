/*
 * Links a permission id to a role id as two integers.
 */
namespace Dashboard.Backend.BLL.DTO.Response.RolePermission
{
    public class PermissionResponse
    {
        public int id { get; set; }
        public int roleId { get; set; }
    }
}
