/*
 * Reads, adds, updates and deletes the claims attached to API keys, with each result wrapped in a
 * ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IApiKeyClaimService
    {
        Task<ServiceResult<ApiKeyClaim>> GetById(int id);
        Task<ServiceResult<List<ApiKeyClaim>>> GetListByApiKeyId(int apiKeyId);
        Task<ServiceResult<ApiKeyClaim>> Add(ApiKeyClaim apiKeyClaim);
        Task<ServiceResult<ApiKeyClaim>> Update(ApiKeyClaim apiKeyClaim);
        /// <summary>
        /// Takes the claim entity itself rather than an id.
        /// </summary>
        Task<ServiceResult<bool>> Delete(ApiKeyClaim apiKeyClaim);
    }
}
