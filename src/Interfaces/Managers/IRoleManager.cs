/*
 * Lists, reads, adds, edits and deletes roles and lists the available permissions. Every call is
 * asynchronous, and changes also take the acting user's id and the HttpRequest.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IRoleManager
    {
        Task<GenericResponse<object>> GetRolesAsync();
        Task<GenericResponse<object>> GetRoleByIdAsync(int roleId);
        Task<GenericResponse<object>> GetPermissionListAsync();
        Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
    }
}
