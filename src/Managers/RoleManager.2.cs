/*
 * Adds, edits, deletes and reads roles (OperationClaim records) along with the permission ids
 * attached to them. Each method returns a GenericResponse whose success flag stays false, with a
 * message, when a check fails. Writes go through the role service first and then the
 * role-permission service. Most successful steps are followed by an audit entry carrying the user
 * id, the caller IP taken from the HTTP request, and before and after snapshots. Requested
 * permission ids are checked against GenericHelper.GetUserPermissions before anything is written.
 * The role with id 1 is protected from change, and the name "SystemAdmin" is also guarded on
 * delete and hidden from the role list.
 */
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.RolePermission;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Managers
{
    public class RoleManager : IRoleManager
    {
        /// <summary>
        /// Reads, adds, updates and deletes the OperationClaim rows themselves.
        /// </summary>
        private readonly IRoleService _roleService;
        /// <summary>
        /// Owns the links between a role id and its permission ids.
        /// </summary>
        private readonly IRolePermissionService _rolePermissionService;
        private readonly ILogService _logService;

        public RoleManager(
            IRoleService roleService,
            IRolePermissionService rolePermissionService,
            ILogService logService)
        {
            _roleService = roleService;
            _rolePermissionService = rolePermissionService;
            _logService = logService;
        }

        /// <summary>
        /// Validates the name and the permission ids, stores the role, then attaches the
        /// permissions, logging each stored step. The method has no awaits, so it completes
        /// synchronously despite its signature.
        /// </summary>
        public async Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, HttpRequest httpRequest)
        {
            var result = new GenericResponse<object>();

            // Null or empty names are rejected before any write, but a name of only spaces passes
            // this check.
            if (string.IsNullOrEmpty(req.name))
            {
                result.message = "Rol isim alanı boş olamaz.";
                return result;
            }

            if (req.permissions != null &&
                req.permissions.Any())
            {
                var systemPermissions = GenericHelper.GetUserPermissions().ToList();
                // Rejects the request if any id is missing from the system list. For example,
                // permissions [3, 99] against system ids 1 to 10 fail on 99, and nothing is
                // written.
                if (req.permissions.Any(p => systemPermissions.Any(t => t.Id == p) == false))
                {
                    result.message = "Tanımsız permission gönderildi";
                    return result;
                }
            }

            // No id is set here; the stored id is read back from addRoleResult.Data for logging
            // and permission linking.
            var roleData = new OperationClaim()
            {
                OC_Name = req.name,
                OC_Status = req.status
            };

            var addRoleResult = _roleService.AddRole(roleData);
            if (!addRoleResult.Success)
            {
                result.message = "Rol eklenirken bir hata oluştu.";
                return result;
            }

            //log
            try
            {
                // Logging errors are swallowed so that a role already stored is not reported as a
                // failure.
                var roleIpAddress = GenericHelper.GetIPAddress(httpRequest);
                _logService.AddLog(userId.ToString(), "OC_OPERATIONCLAIMS", "ADD", addRoleResult.Data.OC_ID, true, Enums.LogType.OperationClaim, roleIpAddress, null, addRoleResult.Data);
            }
            catch
            {
                // ignored
            }

            // Rolle izin ekleme bölümü
            if (req.permissions != null &&
                req.permissions.Any())
            {
                // The role is already saved at this point, so a failure here returns an error
                // while the role stays stored without permissions.
                var addPermissionResult = _rolePermissionService.AddRolePermissions(addRoleResult.Data.OC_ID, req.permissions);
                if (!addPermissionResult.Success)
                {
                    result.message = "Rol izinleri eklenirken bir hata oluştu.";
                    return result;
                }

                //işlemin logu loglanır.
                try
                {
                    var roleIpAddress = GenericHelper.GetIPAddress(httpRequest);
                    _logService.AddLog(userId.ToString(), "ROLE_PERMISSIONS", "ADD", addRoleResult.Data.OC_ID, true, Enums.LogType.OperationClaim, roleIpAddress, null, addPermissionResult.Data);
                }
                catch
                {
                    // ignored
                }
            }

            result.success = true;
            return result;
        }

        /// <summary>
        /// Looks up the role, refuses active or system roles, deletes it and logs a snapshot, then
        /// clears and logs its permission links.
        /// </summary>
        public async Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, HttpRequest httpRequest)
        {
            var result = new GenericResponse<object>();

            // Rol bilgisi bulunuyor
            var findRoleResult = _roleService.GetRoleById(roleId);
            if (!findRoleResult.Success)
            {
                result.message = "Rol bulunamadı";
                return result;
            }

            // Only a status of 1 blocks deletion, so a role must be set to another status first.
            if (findRoleResult.Data.OC_Status == 1)
            {
                result.message = "Aktif rol silinemez.";
                return result;
            }

            // The system role is caught by id 1 or by the exact name "SystemAdmin", whichever
            // matches.
            if (findRoleResult.Data.OC_ID == 1 || findRoleResult.Data.OC_Name == "SystemAdmin")
            {
                result.message = "Sistem rolü silinemez.";
                return result;
            }

            // The JSON round trip makes a separate copy, so the logged old value does not depend
            // on the entity object handed to DeleteRole.
            var oldRole = JsonConvert.DeserializeObject<OperationClaim>(JsonConvert.SerializeObject(findRoleResult.Data));
            _roleService.DeleteRole(findRoleResult.Data);

            //işlemin logu loglanır.
            try
            {
                var roleIpAddress = GenericHelper.GetIPAddress(httpRequest);
                _logService.AddLog(userId.ToString(), "OC_OPERATIONCLAIMS", "DELETE", roleId, true, Enums.LogType.OperationClaim, roleIpAddress, oldRole, null);
            }
            catch (Exception)
            {
                // This log step rethrows, unlike the others. A logging failure therefore reaches
                // the caller after the role is deleted, and the permission cleanup below is
                // skipped.
                throw;
            }

            // Role İlişki tablosundaki değerleri topla
            var findRolePermissionResult = _rolePermissionService.GetRolePermissionsByRoleId(roleId);
            // The links are fetched before clearing so that the removed set can still be logged.
            if (findRolePermissionResult.Success)
            {
                //işlemin logu loglanır.
                try
                {
                    // ClearRolePermissions sits inside the swallowing try, so its failure does not
                    // change the result.
                    _rolePermissionService.ClearRolePermissions(roleId);
                    var removeRolePermission = JsonConvert.DeserializeObject<List<RolePermission>>(JsonConvert.SerializeObject(findRolePermissionResult.Data));
                    var roleIpAddress = GenericHelper.GetIPAddress(httpRequest);
                    _logService.AddLog(userId.ToString(), "ROLE_PERMISSION", "DELETE", roleId, true, Enums.LogType.OperationClaim, roleIpAddress, removeRolePermission, null);
                }
                catch
                {
                    // ignored
                }
            }

            // Success is reported once the role delete and its log have run, whatever happened to
            // the permission cleanup.
            result.success = true;

            return result;
        }

        /// <summary>
        /// Validates the input, updates the role's name and status, then replaces all of its
        /// permission links with the requested ones.
        /// </summary>
        public async Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, HttpRequest httpRequest)
        {
            var result = new GenericResponse<object>();

            if (string.IsNullOrEmpty(req.name))
            {
                result.message = "Rol isim alanı boş olamaz.";
                return result;
            }

            // Rol bilgileri çekiliyor
            var findRoleResult = _roleService.GetRoleById(req.id);
            if (!findRoleResult.Success)
            {
                result.message = "Rol bulunamadı";
                return result;
            }

            // Only id 1 is checked here; the name is not, unlike in delete.
            if (findRoleResult.Data.OC_ID == 1)
            {
                result.message = "SystemAdmin rolü düzenlenemez.";
                return result;
            }

            if (req.permissions != null &&
                req.permissions.Any())
            {
                var systemPermissions = GenericHelper.GetUserPermissions().ToList();
                if (req.permissions.Any(p => systemPermissions.Any(t => t.Id == p) == false))
                {
                    result.message = "Tanımsız permission gönderildi";
                    return result;
                }
            }

            // The snapshot must be taken before the next lines, because updateRoleData is the same
            // object as findRoleResult.Data and is changed in place.
            var roleLogOld = JsonConvert.DeserializeObject<OperationClaim>(JsonConvert.SerializeObject(findRoleResult.Data));

            // Role Güncelleniyor
            var updateRoleData = findRoleResult.Data;
            updateRoleData.OC_Status = req.status;
            updateRoleData.OC_Name = req.name;

            var updatedRoleResult = _roleService.UpdateRole(updateRoleData);
            if (!updatedRoleResult.Success)
            {
                result.message = "Role güncellenirken hata oluştu";
                return result;
            }

            //Log Kayıt edilmesi
            try
            {
                var roleLogNew = updatedRoleResult.Data;
                var newRoleIpAdress = GenericHelper.GetIPAddress(httpRequest);
                _logService.AddLog(userId.ToString(), "OC_OPERATIONCLAIMS", "EDIT", updateRoleData.OC_ID, true, Enums.LogType.OperationClaim, newRoleIpAdress, roleLogOld, roleLogNew);
            }
            catch
            {
                // ignored
            }

            // Role ait ilişkiler çekiliyor
            var findedRolePermissionsResult = _rolePermissionService.GetRolePermissionsByRoleId(req.id);
            // Existing links are cleared whenever the lookup succeeds. A request with null or
            // empty permissions therefore leaves the role with no permissions, since nothing is
            // added back.
            if (findedRolePermissionsResult.Success)
            {
                var removedRolePermissionResult = _rolePermissionService.ClearRolePermissions(req.id);
                if (!removedRolePermissionResult.Success)
                {
                    result.message = "Rol izinleri temizlenirken bir hata oluştu.";
                    return result;
                }
            }

            // Rolle izin ekleme bölümü
            if (req.permissions != null &&
                req.permissions.Any())
            {
                // If adding fails, the old links are already cleared, so the role ends up with no
                // permissions and the request returns an error.
                var addPermissionResult = _rolePermissionService.AddRolePermissions(findRoleResult.Data.OC_ID, req.permissions);
                if (!addPermissionResult.Success)
                {
                    result.message = "Rol izinleri eklenirken bir hata oluştu.";
                    return result;
                }

                //Değişiklik yapılmış veriyi tutuyor
                try
                {
                    var roleIpAddress = GenericHelper.GetIPAddress(httpRequest);
                    // The before value is the lookup result taken prior to clearing, and the after
                    // value is the result of the add.
                    _logService.AddLog(userId.ToString(), "ROLE_ROLEPERMISSION", "EDIT", updateRoleData.OC_ID, true, Enums.LogType.OperationClaim, roleIpAddress, findedRolePermissionsResult.Data, addPermissionResult.Data);
                }
                catch
                {
                    // ignored
                }
            }

            result.success = true;

            return result;
        }

        /// <summary>
        /// Returns every permission defined in GenericHelper.GetUserPermissions, whether or not any
        /// role holds it.
        /// </summary>
        public async Task<GenericResponse<object>> GetPermissionListAsync()
        {
            var result = new GenericResponse<object>();
            var userPermissions = GenericHelper.GetUserPermissions();

            // When the list is empty, data stays null but success is still true.
            if (userPermissions.Any())
            {
                result.data = userPermissions;
            }

            result.success = true;
            return result;
        }

        /// <summary>
        /// Builds one role's detail, including its permission links, for display.
        /// </summary>
        public async Task<GenericResponse<object>> GetRoleByIdAsync(int roleId)
        {
            var result = new GenericResponse<object>();

            var findedRoleResult = _roleService.GetRoleById(roleId);
            // A missing role or missing permission links still returns success true, with a
            // message and no data.
            if (!findedRoleResult.Success)
            {
                result.message = "Rol bulunamadı";
                result.success = true;
                return result;
            }

            var findedRolePermissionsResult = _rolePermissionService.GetRolePermissionsByRoleId(roleId);
            if (!findedRolePermissionsResult.Success)
            {
                result.message = "Rol izinleri bulunamadı";
                result.success = true;
                return result;
            }

            // The description is always empty. Each link maps ROLE_PermissionId to id and
            // ROLE_RoleId to roleId.
            var roleDetail = new RolePermissionResponse()
            {
                id = roleId,
                name = findedRoleResult.Data.OC_Name,
                description = "",
                status = findedRoleResult.Data.OC_Status,
                permissions = findedRolePermissionsResult.Data.Select(t => new PermissionResponse()
                {
                    id = t.ROLE_PermissionId,
                    roleId = t.ROLE_RoleId
                }).ToList()
            };

            result.data = roleDetail;
            result.success = true;
            return result;
        }

        public async Task<GenericResponse<object>> GetRolesAsync()
        {
            var result = new GenericResponse<object>();

            var roles = _roleService.GetRoles();
            if (roles.Success)
            {
                // Roles named exactly "SystemAdmin" are left out of the list. Only name, id and
                // status are exposed.
                result.data = roles.Data.Select(t => new
                {
                    name = t.OC_Name,
                    id = t.OC_ID,
                    status = t.OC_Status
                }).Where(t => t.name != "SystemAdmin").ToList();
                result.success = true;
                return result;
            }

            // When the role service fails, success stays false and no message is set.
            return result;
        }
    }
}
