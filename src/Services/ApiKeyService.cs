/*
 * Manages access keys and their permission claims on top of two repositories. Every lookup and
 * write method wraps one repository call and turns any exception into a failed ServiceResult
 * carrying its message, so callers check the result instead of catching. Issue generates a random
 * key, stores only its hash and prefix, then adds one claim per distinct valid permission pointing
 * at the new key's ID. The plain key appears only in Issue's response, and keys and claims count
 * as active when their status is above zero.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System.Security.Cryptography;

namespace Dashboard.Backend.BLL.Services;

public class ApiKeyService : IApiKeyService
{
    private readonly IApiKeyRepository _apiKeyRepository;
    private readonly IApiKeyClaimRepository _apiKeyClaimRepository;

    public ApiKeyService(
        IApiKeyRepository apiKeyRepository,
        IApiKeyClaimRepository apiKeyClaimRepository)
    {
        _apiKeyRepository = apiKeyRepository;
        _apiKeyClaimRepository = apiKeyClaimRepository;
    }

    /// <summary>
    /// Looks up by ID with no status or expiry filter, so inactive keys are still returned; a
    /// missing row gives a ContentNotFound failure, not an exception.
    /// </summary>
    public async Task<ServiceResult<ApiKey>> GetById(int id)
    {
        ServiceResult<ApiKey> result = new();
        try
        {
            var apiKey = _apiKeyRepository.Get(x => x.API_ID == id);
            if (apiKey == null)
            {
                result = ServiceResult<ApiKey>.Fail("ApiKey bulunamadı", Messages.ContentNotFound);
                return result;
            }
            result = ServiceResult<ApiKey>.Ok(apiKey, Messages.Success);
        }
        catch (Exception ex) { result = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    /// <summary>
    /// Finds a key by the public prefix Issue creates; like GetById, it ignores status and expiry.
    /// </summary>
    public async Task<ServiceResult<ApiKey>> GetByPrefix(string prefix)
    {
        ServiceResult<ApiKey> result = new();
        try
        {
            var apiKey = _apiKeyRepository.Get(x => x.API_Prefix == prefix);
            if (apiKey == null)
            {
                result = ServiceResult<ApiKey>.Fail("ApiKey bulunamadı", Messages.ContentNotFound);
                return result;
            }
            result = ServiceResult<ApiKey>.Ok(apiKey, Messages.Success);
        }
        catch (Exception ex) { result = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    /// <summary>
    /// Returns permission IDs only for claims with status above zero; an unknown key ID gives a
    /// successful empty list.
    /// </summary>
    public async Task<ServiceResult<List<int>>> GetClaimIds(int apiKeyId)
    {
        ServiceResult<List<int>> result = new();
        try
        {
            var ids = _apiKeyClaimRepository
                .GetList(x => x.AKC_ApiKeyId == apiKeyId && x.AKC_Status > 0)
                .Select(x => x.AKC_PermissionId)
                .ToList();
            result = ServiceResult<List<int>>.Ok(ids, Messages.Success);
        }
        catch (Exception ex) { result = ServiceResult<List<int>>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public async Task<ServiceResult<List<ApiKey>>> GetList()
    {
        ServiceResult<List<ApiKey>> result = new();
        try
        {
            // Unlike GetListByUserId, no owner or status filter is applied.
            var apiKeys = _apiKeyRepository.GetList(null).ToList();
            result = ServiceResult<List<ApiKey>>.Ok(apiKeys, Messages.Success);
        }
        catch (Exception ex) { result = ServiceResult<List<ApiKey>>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public async Task<ServiceResult<List<ApiKey>>> GetListByUserId(int userId)
    {
        ServiceResult<List<ApiKey>> result = new();
        try
        {
            var apiKeys = _apiKeyRepository.GetList(x => x.API_OwnerUserId == userId && x.API_Status > 0).ToList();
            result = ServiceResult<List<ApiKey>>.Ok(apiKeys, Messages.Success);
        }
        catch (Exception ex) { result = ServiceResult<List<ApiKey>>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public async Task<ServiceResult<ApiKey>> Add(ApiKey apiKey)
    {
        ServiceResult<ApiKey> result = new();
        try
        {
            _apiKeyRepository.Add(apiKey);
            result = ServiceResult<ApiKey>.Ok(apiKey, Messages.Added);
        }
        catch (Exception ex) { result = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public async Task<ServiceResult<ApiKey>> Update(ApiKey apiKey)
    {
        ServiceResult<ApiKey> result = new();
        try
        {
            _apiKeyRepository.Update(apiKey);
            result = ServiceResult<ApiKey>.Ok(apiKey, Messages.Update);
        }
        catch (Exception ex) { result = ServiceResult<ApiKey>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public async Task<ServiceResult<bool>> Delete(ApiKey apiKey)
    {
        ServiceResult<bool> result = new();
        try
        {
            _apiKeyRepository.Delete(apiKey);
            result = ServiceResult<bool>.Ok(true, Messages.Delete);
        }
        catch (Exception ex) { result = ServiceResult<bool>.Fail(ex.Message, Messages.Error); }
        return result;
    }

    public GenericResponse<object?> Issue(int issuerUserId, string name, int[] apiKeyPermissionIds, DateTime? expiresAt)
    {
        GenericResponse<object?> response = new();
        // A null or empty array returns early with only the message set and nothing stored.
        if (apiKeyPermissionIds == null || apiKeyPermissionIds.Length == 0)
        {
            response.message = "En az bir yetki seçilmelidir.";
            return response;
        }

        // Drops IDs not defined in the permission enum and any repeats, e.g. [2, 2, 99] with 99
        // undefined becomes [2]; if nothing is left, no key is created.
        var distinct = apiKeyPermissionIds.Where(id => Enum.IsDefined(typeof(Enums.ApiKeyPermission), id)).Distinct().ToArray();
        if (distinct.Length == 0)
        {
            response.message = "Geçersiz yetki değerleri.";
            return response;
        }

        // 32 random bytes give 44 Base64 characters ending in one '='; replacing + and / with -
        // and _ and trimming the padding leaves a 43-character URL-safe body.
        byte[] raw = RandomNumberGenerator.GetBytes(32);
        string body = Convert.ToBase64String(raw)
            .Replace("+", "-")
            .Replace("/", "_")
            .TrimEnd('=');
                // Three random bytes become six lowercase hex characters, so the prefix is 11
                // characters and the full key is 11 + 1 + 43 = 55.
                string rnd = Convert.ToHexString(RandomNumberGenerator.GetBytes(3)).ToLower();
                string prefix = "dyno_" + rnd;
                string plain = prefix + "_" + body;
                // Only this hash and the prefix are persisted; the plain key is not stored, so the
                // response below is its only appearance.
                string hash = GenericHelper.Hash(plain);

        var apiKey = new ApiKey
        {
            API_OwnerUserId = issuerUserId,
            API_CreatedByUserId = issuerUserId,
            API_Name = name,
            API_Prefix = prefix,
            API_KeyHash = hash,
            API_Status = (int)Enums.Status.Active,
            API_ExpiresAt = expiresAt,
            API_CreatedAt = DateTime.UtcNow
        };

        _apiKeyRepository.Add(apiKey);

        // Each claim reads apiKey.API_ID after the add, so the repository must have assigned the
        // new ID by then; this method has no try/catch, so repository errors reach the caller.
        foreach (int permissionId in distinct)
        {
            _apiKeyClaimRepository.Add(new ApiKeyClaim
            {
                AKC_ApiKeyId = apiKey.API_ID,
                AKC_PermissionId = permissionId,
                AKC_Status = (int)Enums.Status.Active
            });
        }

        response.success = true;
        // Returns the new ID, the prefix for later lookup via GetByPrefix, and the plain key for
        // the caller to hand over.
        response.data = new
        {
            id = apiKey.API_ID,
            keyPrefix = prefix,
            plainKey = plain
        };
        return response;
    }
}
