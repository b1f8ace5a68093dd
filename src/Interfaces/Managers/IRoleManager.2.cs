/*
 * Declares role administration: listing roles and permissions, fetching one role, and adding,
 * editing or deleting roles. Every method is asynchronous and returns an untyped payload. The
 * write methods take the acting user id and the HTTP request.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
public interface IRoleManager
{
    Task<GenericResponse<object>> GetRolesAsync();
    Task<GenericResponse<object>> GetRoleByIdAsync(int roleId);
    Task<GenericResponse<object>> GetPermissionListAsync();
    Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, HttpRequest httpRequest);
    Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, HttpRequest httpRequest);
    Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, HttpRequest httpRequest);    
}

}
