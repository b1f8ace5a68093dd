/*
 * Handles API keys and the permission claims attached to them by calling the key and claim
 * services and turning each service result into a GenericResponse. When a service call fails, the
 * response carries only that service's message. Reads map each stored key to a list-item DTO,
 * while writes return the stored entity itself. Each add, update or delete follows a fixed order:
 * check the input, load the existing row where needed, persist the change, then write an audit log
 * entry. Exceptions from the logging step are swallowed, so a change that was already saved is
 * still reported as successful.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.ApiKey;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Managers;

public class ApiKeyManager : IApiKeyManager
{
    /// <summary>
    /// The key service covers key rows and also supplies a key's claim ids, while the claim service
    /// covers single claim rows.
    /// </summary>
    private readonly IApiKeyService _apiKeyService;
    private readonly IApiKeyClaimService _apiKeyClaimService;
    private readonly IUserService _userService;
    private readonly ILogService _logService;

    public ApiKeyManager(IApiKeyService apiKeyService, IApiKeyClaimService apiKeyClaimService, IUserService userService, ILogService logService)
    {
        _apiKeyService = apiKeyService;
        _apiKeyClaimService = apiKeyClaimService;
        _userService = userService;
        _logService = logService;
    }



    /// <summary>
    /// On failure only message is set and success is never set to true. On success, data is a list
    /// of list items.
    /// </summary>
    public async Task<GenericResponse<object>> GetAllAsync()
    {
        var res = new GenericResponse<object>();

        var getResponse = await _apiKeyService.GetList();
        if (!getResponse.Success)
        {
            res.message = getResponse.Message;
            return res;
        }

        res.success = true;
        res.data = getResponse.Data.Select(ToListItem).ToList();

        return res;
    }

    public async Task<GenericResponse<object>> GetByIdAsync(int id)
    {
        var res = new GenericResponse<object>();

        var getResponse = await _apiKeyService.GetById(id);
        if (!getResponse.Success)
        {
            res.message = getResponse.Message;
            return res;
        }

        res.success = true;
        // Like the list, this returns the list item, leaving the key hash out.
        res.data = ToListItem(getResponse.Data);

        return res;
    }

    /// <summary>
    /// The service chooses which keys match userId. If it reports success with no matching keys,
    /// data is an empty list and success is still true.
    /// </summary>
    public async Task<GenericResponse<object>> GetByUserIdAsync(int userId)
    {
        var res = new GenericResponse<object>();

        var getResponse = await _apiKeyService.GetListByUserId(userId);
        if (!getResponse.Success)
        {
            res.message = getResponse.Message;
            return res;
        }

        res.success = true;
        res.data = getResponse.Data.Select(ToListItem).ToList();

        return res;
    }

    /// <summary>
    /// Copies the key's visible columns field by field. API_KeyHash is not copied, so the three Get
    /// methods never return the hash.
    /// </summary>
    private static DTO.ApiKey.ApiKeyListItemDto ToListItem(ApiKey k) => new()
    {
        Id = k.API_ID,
        OwnerUserId = k.API_OwnerUserId,
        CreatedByUserId = k.API_CreatedByUserId,
        Name = k.API_Name,
        Prefix = k.API_Prefix,
        Status = k.API_Status,
        ExpiresAt = k.API_ExpiresAt,
        LastUsedAt = k.API_LastUsedAt,
        CreatedAt = k.API_CreatedAt
    };

    /// <summary>
    /// The caller sends a key that is already hashed, together with its prefix, and the manager
    /// does no hashing itself. When OwnerUserId is missing, the requesting user becomes the owner.
    /// For example, with OwnerUserId null and requestUserId 7, both the owner and the creator are
    /// 7. Status defaults to 1, and CreatedAt is set in UTC.
    /// </summary>
    public async Task<GenericResponse<object>> AddAsync(ApiKeyDto dto, int requestUserId, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        // Gerekli alan kontrolleri
        if (string.IsNullOrWhiteSpace(dto.KeyHash) || string.IsNullOrWhiteSpace(dto.Prefix))
        {
            res.message = "Prefix ve KeyHash alanları boş olamaz.";
            return res;
        }

        // The null-forgiving operator on KeyHash relies on the whitespace check above having
        // passed.
        var entity = new ApiKey
        {
            API_OwnerUserId = dto.OwnerUserId ?? requestUserId, // verilmezse işlemi yapan user'ın kendisi
            API_CreatedByUserId = requestUserId,
            API_Name = dto.Name,
            API_Prefix = dto.Prefix,
            API_KeyHash = dto.KeyHash!,
            API_Status = dto.Status ?? 1,
            API_ExpiresAt = dto.ExpiresAt,
            API_CreatedAt = DateTime.UtcNow
        };

        var addResponse = await _apiKeyService.Add(entity);
        if (!addResponse.Success)
        {
            res.message = addResponse.Message;
            return res;
        }

        try
        {
            // The log entry is keyed by the table name API_APIKEY and the id of the stored entity,
            // and it stores the whole entity as newvalue.
            _logService.AddLog(
                requestUserId.ToString(),
                "API_APIKEY",
                "ADD",
                addResponse.Data.API_ID,
                true,
                Dashboard.Backend.DAL.Enums.Enums.LogType.ApiKey,
                BLL.Helpers.GenericHelper.GetIPAddress(httpRequest),
                newvalue: addResponse.Data
            );
        }
        catch { /* IP/log hatası API key oluşturmayı engellemez */ }

        res.success = true;
        // Unlike the Get methods, this returns the stored entity rather than a list item, so its
        // KeyHash field is included.
        res.data = addResponse.Data;

        return res;
    }

    /// <summary>
    /// Only Name, Status and ExpiresAt can change. Owner, prefix and hash stay as loaded.
    /// </summary>
    public async Task<GenericResponse<object>> UpdateAsync(ApiKeyDto dto, int requestUserId, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        // A missing Id is rejected before any service call is made.
        if (dto.Id == null)
        {
            res.message = "Id alanı boş olamaz.";
            return res;
        }

        var getResponse = await _apiKeyService.GetById(dto.Id.Value);
        if (!getResponse.Success)
        {
            res.message = getResponse.Message;
            return res;
        }

        var apiKey = getResponse.Data;

        // A null field in the DTO keeps the stored value, so these fields cannot be set to null
        // here. For example, with Id 5 and only Status 0 sent, the status becomes 0 and the name
        // and expiry stay the same.
        apiKey.API_Name = dto.Name ?? apiKey.API_Name;
        apiKey.API_Status = dto.Status ?? apiKey.API_Status;
        apiKey.API_ExpiresAt = dto.ExpiresAt ?? apiKey.API_ExpiresAt;

        var updateResponse = await _apiKeyService.Update(apiKey);
        if (!updateResponse.Success)
        {
            res.message = updateResponse.Message;
            return res;
        }

        try
        {
            // The loaded entity was changed in place before saving, so only the new state reaches
            // the log.
            _logService.AddLog(
                requestUserId.ToString(),
                "API_APIKEY",
                "EDIT",
                apiKey.API_ID,
                true,
                Dashboard.Backend.DAL.Enums.Enums.LogType.ApiKey,
                BLL.Helpers.GenericHelper.GetIPAddress(httpRequest),
                newvalue: updateResponse.Data
            );
        }
        catch { /* IP/log hatası update'i engellemez */ }

        res.success = true;
        res.data = updateResponse.Data;

        return res;
    }

    /// <summary>
    /// The key is loaded first because Delete takes the entity and the log records it. If the load
    /// fails, nothing is deleted.
    /// </summary>
    public async Task<GenericResponse<object>> DeleteAsync(int id, int requestUserId, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        var getResult = await _apiKeyService.GetById(id);
        if (!getResult.Success)
        {
            res.message = getResult.Message;
            return res;
        }

        var deleteResult = await _apiKeyService.Delete(getResult.Data);
        if (!deleteResult.Success)
        {
            res.message = deleteResult.Message;
            return res;
        }

        try
        {
            // newvalue holds the key as it was just before deletion.
            _logService.AddLog(
                requestUserId.ToString(),
                "API_APIKEY",
                "DELETE",
                id,
                true,
                Dashboard.Backend.DAL.Enums.Enums.LogType.ApiKey,
                BLL.Helpers.GenericHelper.GetIPAddress(httpRequest),
                newvalue: getResult.Data
            );
        }
        catch { /* IP/log hatası silmeyi engellemez */ }

        res.success = true;
        // Only the deleted id is returned.
        res.data = id;

        return res;
    }

    /// <summary>
    /// The key service supplies the claim ids for the key. Ids that are not members of
    /// ApiKeyPermission are dropped, and repeated ids collapse into one entry. For example, if the
    /// service returns [3, 3, 999] and 999 is not an enum member, the result is a single entry for
    /// 3.
    /// </summary>
    public async Task<GenericResponse<object>> GetPermissionsByApiKeyIdAsync(int apiKeyId)
    {
        var res = new GenericResponse<object>();

        var apiKeyClaimIds = await _apiKeyService.GetClaimIds(apiKeyId);
        if (!apiKeyClaimIds.Success)
        {
            res.message = apiKeyClaimIds.Message;
            return res;
        }

        // DB'deki claim id'leri ApiKeyPermission enum ile eşleştir
        var keyPermissions = apiKeyClaimIds.Data
            .Where(id => Enum.IsDefined(typeof(Dashboard.Backend.DAL.Enums.Enums.ApiKeyPermission), id))
            .Select(id => (Dashboard.Backend.DAL.Enums.Enums.ApiKeyPermission)id)
            .Distinct()
            .Select(p => (
                PermissionId: (int)p,
                PermissionName: p.ToString(),
                Description: p.GetDescription()
            ))
            .ToList();

        res.success = true;
        res.data = keyPermissions;
        return res;
    }

    /// <summary>
    /// ApiKeyPermission enum'undaki tüm yetkileri listeler.
    /// Yönetici hangi anahtara hangi yetkiyi vermek istediğini seçebilsin diye kullanılır.
    /// </summary>
    public async Task<GenericResponse<object>> GetApiKeyPermissionListAsync()
    {
        // The method contains no awaits, so it finishes synchronously and always succeeds. Items
        // come in the order Enum.GetValues returns them.
        return new GenericResponse<object>
        {
            success = true,
            data = Enum.GetValues(typeof(Dashboard.Backend.DAL.Enums.Enums.ApiKeyPermission))
                .Cast<Dashboard.Backend.DAL.Enums.Enums.ApiKeyPermission>()
                .Select(p => (
                    PermissionId: (int)p,
                    PermissionName: p.ToString(),
                    Description: p.GetDescription()
                ))
                .ToList()
        };
    }

    /// <summary>
    /// PermissionId is not checked against ApiKeyPermission here. A stored id outside the enum is
    /// later skipped by GetPermissionsByApiKeyIdAsync. Whether the key exists is left to the claim
    /// service, and Status defaults to 1.
    /// </summary>
    public async Task<GenericResponse<object>> AddClaimAsync(Dashboard.Backend.DAL.DTO.ApiKey.ApiKeyClaimDto dto, int requestUserId, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        // Gerekli alan kontrolleri
        if (dto.ApiKeyId == null || dto.PermissionId == null)
        {
            res.message = "ApiKeyId ve PermissionId alanları boş olamaz.";
            return res;
        }

        var entity = new ApiKeyClaim
        {
            AKC_ApiKeyId = dto.ApiKeyId.Value,
            AKC_PermissionId = dto.PermissionId.Value,
            AKC_Status = dto.Status ?? 1
        };

        var addResponse = await _apiKeyClaimService.Add(entity);
        if (!addResponse.Success)
        {
            res.message = addResponse.Message;
            return res;
        }

        try
        {
            // The claim log uses the table name AKC_APIKEYCLAIM but shares the ApiKey log type
            // with the key operations.
            _logService.AddLog(
                requestUserId.ToString(),
                "AKC_APIKEYCLAIM",
                "ADD",
                addResponse.Data.AKC_ID,
                true,
                Dashboard.Backend.DAL.Enums.Enums.LogType.ApiKey,
                BLL.Helpers.GenericHelper.GetIPAddress(httpRequest),
                newvalue: addResponse.Data
            );
        }
        catch { /* IP/log hatası claim eklemeyi engellemez */ }

        res.success = true;
        res.data = addResponse.Data;

        return res;
    }

    /// <summary>
    /// Follows the same load, delete, log order as DeleteAsync, but on claim rows. The log records
    /// the claim as it was before removal.
    /// </summary>
    public async Task<GenericResponse<object>> DeleteClaimAsync(int claimId, int requestUserId, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        var getResult = await _apiKeyClaimService.GetById(claimId);
        if (!getResult.Success)
        {
            res.message = getResult.Message;
            return res;
        }

        var deleteResult = await _apiKeyClaimService.Delete(getResult.Data);
        if (!deleteResult.Success)
        {
            res.message = deleteResult.Message;
            return res;
        }

        try
        {
            _logService.AddLog(
                requestUserId.ToString(),
                "AKC_APIKEYCLAIM",
                "DELETE",
                claimId,
                true,
                Dashboard.Backend.DAL.Enums.Enums.LogType.ApiKey,
                BLL.Helpers.GenericHelper.GetIPAddress(httpRequest),
                newvalue: getResult.Data
            );
        }
        catch { /* IP/log hatası silmeyi engellemez */ }

        res.success = true;
        res.data = claimId;

        return res;
    }
}
