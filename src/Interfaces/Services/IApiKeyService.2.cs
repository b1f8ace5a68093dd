/*
 * Declares asynchronous data operations on API keys, including lookup by prefix, listing per user
 * and reading a key's claim ids.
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
        /// Issue is the only synchronous member and the only one returning a GenericResponse;
        /// expiresAt may be null.
        /// </summary>
        GenericResponse<object> Issue(int issuerUserId, string name, int[] apiKeyPermissionIds, DateTime? expiresAt);
    }
}
