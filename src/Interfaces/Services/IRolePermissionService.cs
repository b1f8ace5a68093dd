/*
 * Declares adding permission ids to a role, reading a role's permissions and clearing them. The
 * two list results are nullable ServiceResult values.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IRolePermissionService
    {
        ServiceResult<List<RolePermission>>? AddRolePermissions(int roleId, List<int> permissionIds);
        ServiceResult<List<RolePermission>>? GetRolePermissionsByRoleId(int roleId);
        ServiceResult<bool> ClearRolePermissions(int roleId);
    }
}
