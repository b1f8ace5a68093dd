/*
 * Maintains the link rows between a role and its permissions: it adds one row per permission id,
 * removes all rows for a role, and lists them. Adding and clearing go through the repository one
 * row at a time, using its synchronous methods.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Collections.Generic;
using System.Linq;

namespace Dashboard.Backend.BLL.Services
{
    public class RolePermissionService : IRolePermissionService
    {
        private readonly IRolePermissionRepository _rolePermissionRepository;

        public RolePermissionService(IRolePermissionRepository rolePermissionRepository)
        {
            _rolePermissionRepository = rolePermissionRepository;
        }

        public ServiceResult<List<RolePermission>> AddRolePermissions(int roleId, List<int> permissionIds)
        {
            var addedPermissions = new List<RolePermission>();

            // Ids are neither checked nor de-duplicated, so a repeated id produces a repeated row.
            // An empty list returns Success with an empty Data list.
            foreach (var permissionId in permissionIds)
            {
                var rolePermission = _rolePermissionRepository.Add(new RolePermission
                {
                    ROLE_RoleId = roleId,
                    ROLE_PermissionId = permissionId
                });

                addedPermissions.Add(rolePermission);
            }

            return new ServiceResult<List<RolePermission>>
            {
                Success = true,
                Data = addedPermissions
            };
        }

        public ServiceResult<bool> ClearRolePermissions(int roleId)
        {
            // The rows are materialized with ToList before the loop, so Delete is never called
            // while the query is still being enumerated.
            var rolePermissions = _rolePermissionRepository.GetList(t => t.ROLE_RoleId == roleId).ToList();
            foreach (var rolePermission in rolePermissions)
            {
                _rolePermissionRepository.Delete(rolePermission);
            }

            // Success is true even when the role had no rows to remove.
            return new ServiceResult<bool>
            {
                Success = true
            };
        }

        public ServiceResult<List<RolePermission>> GetRolePermissionsByRoleId(int roleId)
        {
            var rolePermissions = _rolePermissionRepository.GetList(t => t.ROLE_RoleId == roleId).ToList();

            // An empty result is reported as failure with a message, so Success false here can
            // simply mean the role has no permissions assigned.
            if (rolePermissions.Any())
            {
                return new ServiceResult<List<RolePermission>>
                {
                    Success = true,
                    Data = rolePermissions
                };
            }

            return new ServiceResult<List<RolePermission>>
            {
                Success = false,
                Message = "No permissions found for the given role ID."
            };
        }
    }
}
