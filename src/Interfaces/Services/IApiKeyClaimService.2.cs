/*
 * Declares asynchronous CRUD for API key claims, including listing every claim of one key. Each
 * call returns a ServiceResult, with deletion reporting a boolean.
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
        Task<ServiceResult<bool>> Delete(ApiKeyClaim apiKeyClaim);
    }
}
