/*
 * Manages the links between a role and its permissions, one RolePermission row per role/permission
 * pair, using synchronous repository calls. Adding and clearing are separate methods, and this
 * class has no transaction joining them. Only the lookup method reports failure; add and clear
 * always report Success unless the repository throws.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Uygulama katmanı — IRolePermissionRepository üzerinden iş kurallarını uygular;
    /// ServiceResult üretir. DAL
    /// somut sınıfına bağımlı değil.
    /// </summary>
    public class RolePermissionService : IRolePermissionService
    {
        private readonly IRolePermissionRepository _rolePermissionRepository;

        public RolePermissionService(IRolePermissionRepository rolePermissionRepository)
        {
            _rolePermissionRepository = rolePermissionRepository;
        }

        public ServiceResult<List<RolePermission>> AddRolePermissions(int roleId, List<int> permissionIds)
        {
            var addedRolePermissions = new List<RolePermission>();
            // Each id becomes its own Add, repeats included, in list order. An empty list returns
            // Success with an empty Data list.
            foreach (var permissionId in permissionIds)
            {
                var rolePermission = _rolePermissionRepository.Add(new RolePermission
                {
                    ROLE_RoleId = roleId,
                    ROLE_PermissionId = permissionId
                });
                addedRolePermissions.Add(rolePermission);
            }
            return new ServiceResult<List<RolePermission>> { Success = true, Data = addedRolePermissions };
        }

        public ServiceResult<bool> ClearRolePermissions(int roleId)
        {
            // ToList materializes the query first, so the deletes are not issued while the query
            // is still being enumerated. Success is returned even when the role had no rows.
            var existingRolePermissions = _rolePermissionRepository.GetList(t => t.ROLE_RoleId == roleId).ToList();
            foreach (var rolePermission in existingRolePermissions)
                _rolePermissionRepository.Delete(rolePermission);
            return new ServiceResult<bool> { Success = true };
        }

        public ServiceResult<List<RolePermission>> GetRolePermissionsByRoleId(int roleId)
        {
            var rolePermission = _rolePermissionRepository.GetList(t => t.ROLE_RoleId == roleId).ToList();
            // A role with no rows counts as a failure with a message, not as an empty success.
            if (rolePermission.Any())
            {
                return new ServiceResult<List<RolePermission>> { Success = true, Data = rolePermission };
            }
            return new ServiceResult<List<RolePermission>> { Success = false, Message = "No permissions found for the given role ID." };
        }
    }
}
