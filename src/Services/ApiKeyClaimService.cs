/*
 * Wraps the API key claim repository in service calls that report outcomes as ServiceResult
 * values. Each method runs one repository operation inside a try block. On success it returns Ok
 * with a success message from Messages. If the repository throws, it returns Fail with the
 * exception text and Messages.Error. The methods share only the injected repository and need no
 * particular call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class ApiKeyClaimService : IApiKeyClaimService
    {
        private readonly IApiKeyClaimRepository _apiKeyClaimRepository;
        public ApiKeyClaimService(IApiKeyClaimRepository apiKeyClaimRepository)
        {
            _apiKeyClaimRepository = apiKeyClaimRepository;
        }

        public async Task<ServiceResult<ApiKeyClaim>> GetById(int id)
        {
            var result = new ServiceResult<ApiKeyClaim>();
            try
            {
                // A null from Get means no claim has this AKC_ID. That case becomes a Fail with
                // Messages.ContentNotFound rather than an exception, so callers must inspect the
                // result.
                var entity = _apiKeyClaimRepository.Get(x => x.AKC_ID == id);
                if (entity == null)
                {
                    result = ServiceResult<ApiKeyClaim>.Fail("ApiKeyClaim bulunamadı", Messages.ContentNotFound);
                }
                else
                {
                    result = ServiceResult<ApiKeyClaim>.Ok(entity, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                result = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<List<ApiKeyClaim>>> GetListByApiKeyId(int apiKeyId)
        {
            var result = new ServiceResult<List<ApiKeyClaim>>();
            try
            {
                // An unknown apiKeyId gives Ok with an empty list, not a Fail as in GetById.
                // ToList materialises the sequence inside the try, so errors raised while
                // enumerating are also caught.
                var list = _apiKeyClaimRepository.GetList(x => x.AKC_ApiKeyId == apiKeyId).ToList();
                result = ServiceResult<List<ApiKeyClaim>>.Ok(list, Messages.Success);
            }
            catch (Exception ex)
            {
                result = ServiceResult<List<ApiKeyClaim>>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<ApiKeyClaim>> Add(ApiKeyClaim apiKeyClaim)
        {
            var result = new ServiceResult<ApiKeyClaim>();
            try
            {
                _apiKeyClaimRepository.Add(apiKeyClaim);
                // The Ok result carries the same instance that was passed in, not one read back
                // from the repository.
                result = ServiceResult<ApiKeyClaim>.Ok(apiKeyClaim, Messages.Added);
            }
            catch (Exception ex)
            {
                result = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<ApiKeyClaim>> Update(ApiKeyClaim apiKeyClaim)
        {
            var result = new ServiceResult<ApiKeyClaim>();
            try
            {
                _apiKeyClaimRepository.Update(apiKeyClaim);
                result = ServiceResult<ApiKeyClaim>.Ok(apiKeyClaim, Messages.Update);
            }
            catch (Exception ex)
            {
                result = ServiceResult<ApiKeyClaim>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<bool>> Delete(ApiKeyClaim apiKeyClaim)
        {
            var result = new ServiceResult<bool>();
            try
            {
                _apiKeyClaimRepository.Delete(apiKeyClaim);
                // The value is true whenever the repository call returns without throwing. False
                // is never produced here; failures appear only as Fail results.
                result = ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception ex)
            {
                result = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
    }
}
