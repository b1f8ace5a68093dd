/*
 * Declares the business-layer contract for API keys and their permission claims. Every operation
 * returns a GenericResponse that wraps an untyped object payload. Reads take only ids. Each change
 * also takes the acting user's id and the current HTTP request.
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
        /// <summary>
        /// Lists the claims attached to one key by that key's id, whereas
        /// GetApiKeyPermissionListAsync takes no argument.
        /// </summary>
        Task<GenericResponse<object>> GetPermissionsByApiKeyIdAsync(int apiKeyId);
        Task<GenericResponse<object>> GetApiKeyPermissionListAsync();
        Task<GenericResponse<object>> AddClaimAsync(ApiKeyClaimDto dto, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> DeleteClaimAsync(int claimId, int requestUserId, HttpRequest httpRequest);
    }
}
