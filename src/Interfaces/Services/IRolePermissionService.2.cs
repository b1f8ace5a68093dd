/*
 * Contract for the permissions of a role: add a list of permission ids to a role, read them back
 * by role id, or clear them.
 */
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IRolePermissionService
    {
        ServiceResult<List<RolePermission>> AddRolePermissions(int roleId, List<int> permissionIds);
        ServiceResult<List<RolePermission>> GetRolePermissionsByRoleId(int roleId);
        ServiceResult<bool> ClearRolePermissions(int roleId);
    }
}
