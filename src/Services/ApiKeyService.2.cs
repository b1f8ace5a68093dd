/*
 * Manages API keys and their permission claims through two repositories. The lookup and write
 * methods follow the ServiceResult pattern, catching exceptions into Fail results. Issue creates a
 * key: it validates the permission ids, generates a random secret, stores only its hash with a
 * short public prefix, then adds one active claim per distinct permission. Claims are linked
 * through the id the key holds after its Add call, so the key must be added first. The raw key
 * exists only in Issue's response, and GetByPrefix finds a stored key from the prefix part of such
 * a raw key.
 */
using System.Security.Cryptography;
using System.Linq.Expressions;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Services;

public class ApiKeyService : IApiKeyService
{
    private readonly IApiKeyRepository _apiKeyRepository;
    private readonly IApiKeyClaimRepository _apiKeyClaimRepository;

    public ApiKeyService(IApiKeyRepository apiKeyRepository, IApiKeyClaimRepository apiKeyClaimRepository)
    {
        _apiKeyRepository = apiKeyRepository;
        _apiKeyClaimRepository = apiKeyClaimRepository;
    }

    public async Task<ServiceResult<ApiKey>> GetById(int id)
    {
        var response = new ServiceResult<ApiKey>();
        try
        {
            var item = _apiKeyRepository.Get(x => x.API_ID == id);
            if (item is null)
            {
                response = ServiceResult<ApiKey>.Fail("ApiKey bulunamadı", Messages.ContentNotFound);
                return response;
            }
            response = ServiceResult<ApiKey>.Ok(item, Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<ApiKey>> GetByPrefix(string prefix)
    {
        var response = new ServiceResult<ApiKey>();
        try
        {
            // The prefix is the first 11 characters of a raw key built by Issue: "dyno_" plus six
            // hex characters.
            var item = _apiKeyRepository.Get(x => x.API_Prefix == prefix);
            if (item is null)
            {
                response = ServiceResult<ApiKey>.Fail("ApiKey bulunamadı", Messages.ContentNotFound);
                return response;
            }
            response = ServiceResult<ApiKey>.Ok(item, Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<List<int>>> GetClaimIds(int apiKeyId)
    {
        var response = new ServiceResult<List<int>>();
        try
        {
            // Only active claims (status above 0) count, and only their permission ids are
            // returned, in repository order.
            var claims = _apiKeyClaimRepository.GetList(x => x.AKC_ApiKeyId == apiKeyId && x.AKC_Status > 0).ToList();
            response = ServiceResult<List<int>>.Ok(claims.Select(x => x.AKC_PermissionId).ToList(), Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<List<int>>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<List<ApiKey>>> GetList()
    {
        var response = new ServiceResult<List<ApiKey>>();
        try
        {
            // Passes null as the filter, and unlike GetListByUserId applies no status condition.
            response = ServiceResult<List<ApiKey>>.Ok(_apiKeyRepository.GetList(null).ToList(), Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<List<ApiKey>>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<List<ApiKey>>> GetListByUserId(int userId)
    {
        var response = new ServiceResult<List<ApiKey>>();
        try
        {
            // Restricted to keys owned by the user and still active (status above 0).
            response = ServiceResult<List<ApiKey>>.Ok(_apiKeyRepository.GetList(x => x.API_OwnerUserId == userId && x.API_Status > 0).ToList(), Messages.Success);
        }
        catch (Exception ex)
        {
            response = ServiceResult<List<ApiKey>>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<ApiKey>> Add(ApiKey apiKey)
    {
        var response = new ServiceResult<ApiKey>();
        try
        {
            _apiKeyRepository.Add(apiKey);
            response = ServiceResult<ApiKey>.Ok(apiKey, Messages.Added);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<ApiKey>> Update(ApiKey apiKey)
    {
        var response = new ServiceResult<ApiKey>();
        try
        {
            _apiKeyRepository.Update(apiKey);
            response = ServiceResult<ApiKey>.Ok(apiKey, Messages.Update);
        }
        catch (Exception ex)
        {
            response = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    public async Task<ServiceResult<bool>> Delete(ApiKey apiKey)
    {
        var response = new ServiceResult<bool>();
        try
        {
            _apiKeyRepository.Delete(apiKey);
            response = ServiceResult<bool>.Ok(true, Messages.Delete);
        }
        catch (Exception ex)
        {
            response = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
        }
        return response;
    }

    /// <summary>
    /// Unlike the other methods this returns a GenericResponse, runs synchronously and has no
    /// try/catch, so repository exceptions reach the caller; on validation failure only the message
    /// is set and success stays at its default.
    /// </summary>
    public GenericResponse<object> Issue(int issuerUserId, string name, int[] apiKeyPermissionIds, DateTime? expiresAt)
    {
        var response = new GenericResponse<object>();

        // A null or empty permission list is rejected before any key material is generated.
        if (apiKeyPermissionIds == null || apiKeyPermissionIds.Length == 0)
        {
            response.message = "En az bir yetki seçilmelidir.";
            return response;
        }

        // Ids not defined in ApiKeyPermission are dropped and repeats collapse, so repeated ids
        // yield one claim and an input with only undefined ids ends up empty and is rejected
        // below.
        var permissions = apiKeyPermissionIds.Where(id => Enum.IsDefined(typeof(ApiKeyPermission), id)).Distinct().ToArray();
        if (permissions.Length == 0)
        {
            response.message = "Geçersiz yetki değerleri.";
            return response;
        }

        // 32 random bytes encode to 44 Base64 characters ending in one "=" pad; swapping "+" and
        // "/" for URL-safe characters and trimming the pad leaves 43 characters.
        var randomPart = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).Replace("+", "-").Replace("/", "_").TrimEnd('=');
        // Three random bytes give six lowercase hex characters.
        var shortId = Convert.ToHexString(RandomNumberGenerator.GetBytes(3)).ToLower();
        var prefix = $"dyno_{shortId}";
        // Raw key length is 11 for the prefix, 1 for the separator and 43 for the random part, 55
        // in total.
        var rawKey = $"{prefix}_{randomPart}";
        // Only this hash is persisted; the raw key is not stored anywhere, so this response is the
        // only place it appears.
        var keyHash = GenericHelper.Hash(rawKey);

        var apiKey = new ApiKey
        {
            API_OwnerUserId = issuerUserId,
            API_CreatedByUserId = issuerUserId,
            API_Name = name,
            API_Prefix = prefix,
            API_KeyHash = keyHash,
            API_Status = 1,
            API_ExpiresAt = expiresAt,
            API_CreatedAt = DateTime.UtcNow
        };

        // Must run before the loop, because each claim copies apiKey.API_ID, relying on Add to
        // fill it in.
        _apiKeyRepository.Add(apiKey);

        // Status 1 makes each claim active, matching the status above 0 filter in GetClaimIds.
        foreach (var permissionId in permissions)
        {
            var claim = new ApiKeyClaim
            {
                AKC_ApiKeyId = apiKey.API_ID,
                AKC_PermissionId = permissionId,
                AKC_Status = 1
            };
            _apiKeyClaimRepository.Add(claim);
        }

        response.success = true;
        // Returns the new id, the prefix and the raw key as an anonymous object.
        response.data = new { apiKeyId = apiKey.API_ID, prefix, rawKey };
        return response;
    }
}
