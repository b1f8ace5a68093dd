/*
 * Wraps calls to a claim repository in ServiceResult envelopes, one method per lookup or write,
 * all sharing the single injected repository. Each method calls the repository synchronously
 * inside a try block and turns any exception into a Fail result carrying the exception message, so
 * callers check the result instead of catching. The methods are marked async but contain no await,
 * so they finish before returning an already completed task.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class ApiKeyClaimService : IApiKeyClaimService
{
    private readonly IApiKeyClaimRepository _apiKeyClaimRepository;

    public ApiKeyClaimService(IApiKeyClaimRepository apiKeyClaimRepository)
    {
        _apiKeyClaimRepository = apiKeyClaimRepository;
    }

    public async Task<ServiceResult<ApiKeyClaim>> GetById(int id)
    {
        var response = new ServiceResult<ApiKeyClaim>();
        try
        {
            // A null from the repository is reported as a Fail result with ContentNotFound rather
            // than thrown, so callers must check the result before using its data.
            var item = _apiKeyClaimRepository.Get(x => x.AKC_ID == id);
            if (item is null)
            {
                response = ServiceResult<ApiKeyClaim>.Fail("ApiKeyClaim bulunamadı", Messages.ContentNotFound);
                return response;
            }
            response = ServiceResult<ApiKeyClaim>.Ok(item, Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<List<ApiKeyClaim>>> GetListByApiKeyId(int apiKeyId)
    {
        var response = new ServiceResult<List<ApiKeyClaim>>();
        try
        {
            // No status condition is applied, so inactive claims (status 0 or below) are returned
            // too, unlike ApiKeyService.GetClaimIds; ToList runs inside the try, so errors raised
            // while enumerating land in the catch.
            response = ServiceResult<List<ApiKeyClaim>>.Ok(
                _apiKeyClaimRepository.GetList(x => x.AKC_ApiKeyId == apiKeyId).ToList(),
                Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<List<ApiKeyClaim>>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<ApiKeyClaim>> Add(ApiKeyClaim apiKeyClaim)
    {
        var response = new ServiceResult<ApiKeyClaim>();
        try
        {
            // The result carries the same instance that was passed in, so any values the
            // repository sets on it during Add are visible to the caller.
            _apiKeyClaimRepository.Add(apiKeyClaim);
            response = ServiceResult<ApiKeyClaim>.Ok(apiKeyClaim, Messages.Added);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<ApiKeyClaim>> Update(ApiKeyClaim apiKeyClaim)
    {
        var response = new ServiceResult<ApiKeyClaim>();
        try
        {
            _apiKeyClaimRepository.Update(apiKeyClaim);
            response = ServiceResult<ApiKeyClaim>.Ok(apiKeyClaim, Messages.Update);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<bool>> Delete(ApiKeyClaim apiKeyClaim)
    {
        var response = new ServiceResult<bool>();
        try
        {
            // The result is true whenever the repository call does not throw.
            _apiKeyClaimRepository.Delete(apiKeyClaim);
            response = ServiceResult<bool>.Ok(true, Messages.Delete);
        }
        catch (Exception ex)
        {
            response = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }
}
