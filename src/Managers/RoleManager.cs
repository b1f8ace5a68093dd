/*
 * Runs role administration on top of three injected services: the role service stores
 * OperationClaim rows, the role permission service stores the permission ids linked to each role,
 * and the log service records audit entries with before and after snapshots plus the caller's IP
 * address. Each public method builds a GenericResponse whose success flag stays false, with a
 * message, whenever a check or service call fails. Writes follow a fixed order: check input and
 * reserved names, write the role, log it, then clear or add permission links and log those. Most
 * audit failures are swallowed, so a logging error does not undo or reject a finished write.
 */
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.RolePermission;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    public class RoleManager : IRoleManager
    {
        private readonly IRoleService _roleService;
        private readonly IRolePermissionService _rolePermissionService;
        private readonly ILogService _logService;

        public RoleManager(IRoleService roleService, IRolePermissionService rolePermissionService, ILogService logService)
        {
            _roleService = roleService;
            _rolePermissionService = rolePermissionService;
            _logService = logService;
        }

        /// <summary>
        /// Creates a role and, when ids are given, its permission links, reporting success only
        /// after both writes succeed. userId and httpRequest feed only the audit entries, and
        /// nothing is awaited, so the returned Task is already complete.
        /// </summary>
        public async Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            // Only null or empty is rejected here, so a name made only of spaces passes this
            // check.
            if (string.IsNullOrEmpty(req.name))
            {
                response.message = "Rol isim alanı boş olamaz.";
                return response;
            }

            // Names that RoleNameHelper reports as admin names are reserved and cannot be given to
            // a new role.
            if (RoleNameHelper.IsAdminRoleName(req.name))
            {
                response.message = "Bu rol adı sisteme ayrılmıştır, kullanılamaz.";
                return response;
            }

            // Permissions are checked before the role is stored, so an undefined id adds
            // nothing.
            if (req.permissions != null && req.permissions.Any())
            {
                // Each requested id must equal the Id of some catalogue entry; for example,
                // requesting [3, 99] against catalogue ids {1, 2, 3} is refused because 99 has no
                // match.
                var systemPermissions = GenericHelper.GetUserPermissions().ToList();
                if (req.permissions.Any(p => !systemPermissions.Any(t => t.Id == p)))
                {
                    response.message = "Tanımsız permission gönderildi";
                    return response;
                }
            }

            // No id is set here; the stored role, including its id, is read back from result.Data.
            OperationClaim operationClaim = new OperationClaim
            {
                OC_Name = req.name,
                OC_Status = req.status
            };

            // Returning here happens before any audit or permission write.
            var result = _roleService.AddRole(operationClaim);
            if (!result.Success)
            {
                response.message = "Rol eklenirken bir hata oluştu.";
                return response;
            }

            try
            {
                // Audit entry with no before-image and the stored role as the after-image; an
                // exception is swallowed, so the role stays created.
                _logService.AddLog(
                    userId.ToString(),
                    "OC_OPERATIONCLAIMS",
                    "ADD",
                    result.Data.OC_ID,
                    true,
                    LogType.Role,
                    GenericHelper.GetIPAddress(httpRequest),
                    null,
                    result.Data
                );
            }
            catch
            {
                // ignored
            }

            if (req.permissions != null && req.permissions.Any())
            {
                // Links use the id of the stored role; if this fails the role row already exists
                // without its permissions, yet the response reports failure.
                var permissionResult = _rolePermissionService.AddRolePermissions(result.Data.OC_ID, req.permissions);
                if (!permissionResult.Success)
                {
                    response.message = "Rol izinleri eklenirken bir hata oluştu.";
                    return response;
                }

                try
                {
                    _logService.AddLog(userId.ToString(),
                        "ROLE_PERMISSIONS",
                        "ADD",
                        result.Data.OC_ID,
                        true,
                        LogType.Role,
                        GenericHelper.GetIPAddress(httpRequest),
                        null,
                        permissionResult.Data
                    );
                }
                catch
                {
                    // ignored
                }
            }

            response.success = true;
            return response;
        }

        /// <summary>
        /// Refuses missing, active and system roles, then deletes the role and clears its
        /// permission links, auditing each step.
        /// </summary>
        public async Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var roleResult = _roleService.GetRoleById(roleId);
            if (!roleResult.Success)
            {
                response.message = "Rol bulunamadı";
                return response;
            }

            // Status 1 blocks deletion, so an active role has to be given another status through
            // EditRoleAsync first.
            if (roleResult.Data.OC_Status == 1)
            {
                response.message = "Aktif rol silinemez.";
                return response;
            }

            // Id 1 or the exact name SystemAdmin is protected; the name test is a plain
            // case-sensitive string comparison.
            if (roleResult.Data.OC_ID == 1 || roleResult.Data.OC_Name == "SystemAdmin")
            {
                response.message = "Sistem rolü silinemez.";
                return response;
            }

            // A JSON round trip makes a separate copy of the role, so the audit before-image keeps
            // its values independent of the object handed to DeleteRole.
            var role = JsonConvert.DeserializeObject<OperationClaim>(JsonConvert.SerializeObject(roleResult.Data));
            _roleService.DeleteRole(roleResult.Data);

            try
            {
                // Unlike the other audit calls, an exception here is rethrown, so it reaches the
                // caller and the permission cleanup below does not run.
                _logService.AddLog(userId.ToString(),
                                   "OC_OPERATIONCLAIMS",
                                   "DELETE",
                                   roleId,
                                   true,
                                   LogType.Role,
                                   GenericHelper.GetIPAddress(httpRequest),
                                   role,
                                   null);
            }
            catch (Exception)
            {
                throw;
            }

            // Links are cleared only when this lookup succeeds; any exception from clearing or
            // logging is swallowed, so the response still reports success.
            var permissionResult = _rolePermissionService.GetRolePermissionsByRoleId(roleId);
            if (permissionResult.Success)
            {
                try
                {
                    _rolePermissionService.ClearRolePermissions(roleId);
                    List<RolePermission>? rolePermissions = JsonConvert.DeserializeObject<List<RolePermission>>(JsonConvert.SerializeObject(permissionResult.Data));
                    _logService.AddLog(userId.ToString(),
                                                          "ROLE_PERMISSION",
                                                          "DELETE",
                                                          roleId,
                                                          true,
                                                          LogType.Role,
                                                          GenericHelper.GetIPAddress(httpRequest),
                                                          rolePermissions,
                                                          null);
                }
                catch
                {
                    // ignored
                }
            }

            response.success = true;
            return response;
        }

        /// <summary>
        /// Updates name and status, then replaces the role's permission links: old links are
        /// cleared before the requested ones are added.
        /// </summary>
        public async Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            if (string.IsNullOrEmpty(req.name))
            {
                response.message = "Rol isim alanı boş olamaz.";
                return response;
            }

            var roleResult = _roleService.GetRoleById(req.id);
            if (!roleResult.Success)
            {
                response.message = "Rol bulunamadı";
                return response;
            }

            // The role with id 1 cannot be edited at all, whatever its name or the requested
            // changes.
            if (roleResult.Data.OC_ID == 1)
            {
                response.message = "SystemAdmin rolü düzenlenemez.";
                return response;
            }

            // An admin-named role may be saved only with its name unchanged; the comparison is
            // ordinal, so a change in letter case alone is still refused.
            bool isAdminRole = RoleNameHelper.IsAdminRoleName(roleResult.Data.OC_Name);
            if (isAdminRole && !string.Equals(req.name, roleResult.Data.OC_Name, StringComparison.Ordinal))
            {
                response.message = "Admin rolünün adı değiştirilemez.";
                return response;
            }

            // A role that is not admin-named cannot be renamed to a reserved name.
            if (!isAdminRole && RoleNameHelper.IsAdminRoleName(req.name))
            {
                response.message = "Bu rol adı sisteme ayrılmıştır, kullanılamaz.";
                return response;
            }

            if (req.permissions != null && req.permissions.Any())
            {
                // A hash set gives quick lookups, and every unknown id is named in the message;
                // for example, requesting [2, 7, 9] against catalogue {1, 2, 3} gives a message
                // ending in "7, 9".
                var systemPermissionIds = GenericHelper.GetUserPermissions().Select(t => t.Id).ToHashSet();
                var invalidPermissions = req.permissions.Where(p => !systemPermissionIds.Contains(p)).ToList();
                if (invalidPermissions.Any())
                {
                    response.message = "Tanımsız yetki gönderildi: " + string.Join(", ", invalidPermissions);
                    return response;
                }
            }

            // The copy must come first, since newRole is the same object as roleResult.Data and
            // setting its fields would otherwise change the before-image too.
            var oldRole = JsonConvert.DeserializeObject<OperationClaim>(JsonConvert.SerializeObject(roleResult.Data));
            var newRole = roleResult.Data;
            newRole.OC_Status = req.status;
            newRole.OC_Name = req.name;

            // If the update fails, the method returns before any audit entry or permission change.
            var updateResult = _roleService.UpdateRole(newRole);
            if (!updateResult.Success)
            {
                response.message = "Role güncellenirken hata oluştu";
                return response;
            }

            try
            {
                _logService.AddLog(userId.ToString(),
                                   "OC_OPERATIONCLAIMS",
                                   "EDIT",
                                   newRole.OC_ID,
                                   true,
                                   LogType.Role,
                                   GenericHelper.GetIPAddress(httpRequest),
                                   oldRole,
                                   updateResult.Data);
            }
            catch
            {
                // ignored
            }

            // When the lookup succeeds the old links are removed, so a null or empty
            // req.permissions leaves the role with none of them.
            var oldPermissionResult = _rolePermissionService.GetRolePermissionsByRoleId(req.id);
            if (oldPermissionResult.Success)
            {
                var removeResult = _rolePermissionService.ClearRolePermissions(req.id);
                if (!removeResult.Success)
                {
                    response.message = "Rol izinleri temizlenirken bir hata oluştu.";
                    return response;
                }
            }

            if (req.permissions != null && req.permissions.Any())
            {
                // roleResult.Data.OC_ID equals newRole.OC_ID, as both names refer to the same
                // object.
                var permissionResult = _rolePermissionService.AddRolePermissions(roleResult.Data.OC_ID, req.permissions);
                if (!permissionResult.Success)
                {
                    response.message = "Rol izinleri eklenirken bir hata oluştu.";
                    return response;
                }
                try
                {
                    // Logs the old link set against the new one; when no permissions are requested
                    // this entry is skipped, so clearing alone writes no permission audit.
                    _logService.AddLog(userId.ToString(),
                        "ROLE_ROLEPERMISSION",
                        "EDIT",
                        newRole.OC_ID,
                        true,
                        LogType.Role,
                        GenericHelper.GetIPAddress(httpRequest),
                        oldPermissionResult.Data,
                        permissionResult.Data
                    );
                }
                catch
                {
                    // ignored
                }
            }

            response.success = true;
            return response;
        }

        /// <summary>
        /// Returns the permission catalogue with success always true; when the catalogue is empty,
        /// data is left unset rather than set to an empty list.
        /// </summary>
        public async Task<GenericResponse<object>> GetPermissionListAsync()
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var data = GenericHelper.GetUserPermissions();
            if (data.Any())
            {
                response.data = data;
            }
            response.success = true;
            return response;
        }

        /// <summary>
        /// The not-found cases still set success to true, with a message and no data, so callers
        /// have to check data rather than success.
        /// </summary>
        public async Task<GenericResponse<object>> GetRoleByIdAsync(int roleId)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var roleResult = _roleService.GetRoleById(roleId);
            if (!roleResult.Success)
            {
                response.message = "Rol bulunamadı";
                response.success = true;
                return response;
            }

            var permissionResult = _rolePermissionService.GetRolePermissionsByRoleId(roleId);
            if (!permissionResult.Success)
            {
                response.message = "Rol izinleri bulunamadı";
                response.success = true;
                return response;
            }
            // Description is always empty, and each permission entry carries only the permission
            // id and role id from the link row.
            RolePermissionResponse rolePermissionResponse = new RolePermissionResponse
            {
                id = roleId,
                name = roleResult.Data.OC_Name,
                description = "",
                status = roleResult.Data.OC_Status,
                permissions = permissionResult.Data.Select(t => new PermissionResponse
                {
                    id = t.ROLE_PermissionId,
                    roleId = t.ROLE_RoleId,
                }).ToList()
            };
            response.data = rolePermissionResponse;
            response.success = true;
            return response;
        }

        /// <summary>
        /// Projects each role to name, id and status and drops those named exactly SystemAdmin; if
        /// the lookup fails, success stays false and no message is set.
        /// </summary>
        public async Task<GenericResponse<object>> GetRolesAsync()
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var roleResult = _roleService.GetRoles();
            if (roleResult.Success)
            {
                response.data = roleResult.Data.Select(t => new
                {
                    name = t.OC_Name,
                    id = t.OC_ID,
                    status = t.OC_Status
                }).Where(t => t.name != "SystemAdmin").ToList();
                response.success = true;
                return response;
            }
            return response;
        }

    }


}
