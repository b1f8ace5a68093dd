/*
 * Manages API keys and the permission claims attached to them, and every result comes back as an
 * untyped object inside a GenericResponse. Calls that change data also take the acting user's id
 * and the HttpRequest, while reads take only ids.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.ApiKey;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IApiKeyManager
    {
        Task<GenericResponse<object>> GetAllAsync();
        Task<GenericResponse<object>> GetByIdAsync(int id);
        Task<GenericResponse<object>> GetByUserIdAsync(int userId);
        Task<GenericResponse<object>> AddAsync(ApiKeyDto dto, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> UpdateAsync(ApiKeyDto dto, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> DeleteAsync(int id, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> GetPermissionsByApiKeyIdAsync(int apiKeyId);
        /// <summary>
        /// Takes no arguments and lists every available permission, whereas the call above is
        /// limited to one key's id.
        /// </summary>
        Task<GenericResponse<object>> GetApiKeyPermissionListAsync();
        Task<GenericResponse<object>> AddClaimAsync(ApiKeyClaimDto dto, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> DeleteClaimAsync(int claimId, int requestUserId, HttpRequest httpRequest);
    }
}
