/*
 * Carries a role's id, name, description and int status with a list of PermissionResponse items,
 * under lower-case property names.
 */
namespace Dashboard.Backend.BLL.DTO.Response.RolePermission
{
    /// <summary>
    /// A role with its permissions.
    /// </summary>
    public class RolePermissionResponse
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int status { get; set; }
        public List<PermissionResponse> permissions { get; set; }
    }
}
