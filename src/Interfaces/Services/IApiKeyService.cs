/*
 * Stores and looks up API keys by id, by prefix or by owning user, reads a key's claim ids, and
 * issues new keys.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IApiKeyService
    {
        Task<ServiceResult<ApiKey>> GetById(int id);
        Task<ServiceResult<ApiKey>> GetByPrefix(string prefix);
        Task<ServiceResult<List<ApiKey>>> GetList();
        Task<ServiceResult<List<ApiKey>>> GetListByUserId(int userId);
        Task<ServiceResult<List<int>>> GetClaimIds(int apiKeyId);
        Task<ServiceResult<ApiKey>> Add(ApiKey apiKey);
        Task<ServiceResult<ApiKey>> Update(ApiKey apiKey);
        Task<ServiceResult<bool>> Delete(ApiKey apiKey);
        /// <summary>
        /// Unlike the other calls, Issue is synchronous and returns a GenericResponse, and
        /// expiresAt may be null.
        /// </summary>
        GenericResponse<object> Issue(
            int issuerUserId,
            string name,
            int[] apiKeyPermissionIds,
            DateTime? expiresAt);
    }
}
