/*
 * Creates and manages stored JSON snapshots of an entity, each numbered per entity. Creating a
 * version builds a page snapshot and serialises it. The new row is numbered one above the highest
 * existing number for the entity. Older rows from the same source are then pruned down to a fixed
 * cap. The remaining methods list, fetch, delete and relabel stored rows by id, returning failures
 * as ServiceResult values rather than exceptions.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Builders;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class VersionService : IVersionService
{
    /// <summary>
    /// The cap applies per entity type, entity id and source. It is counted after the new row is
    /// added, so a group holds at most 30 rows once a create finishes.
    /// </summary>
    private const int MaxVersionsPerEntitySource = 30;

    readonly IVersionRepository _versionRepository;
    readonly IPageSnapshotBuilder _pageSnapshotBuilder;

    public VersionService(IVersionRepository versionRepository, IPageSnapshotBuilder pageSnapshotBuilder)
    {
        _versionRepository = versionRepository;
        _pageSnapshotBuilder = pageSnapshotBuilder;
    }

    public async Task<ServiceResult<VRSVersion>> CreateVersionAsync(
        int entityType, int entityId, int source, int userId, string? label = null, string? note = null)
    {
        // Only type 1 has a snapshot builder. Other types fail with a fixed message before any
        // repository call, outside the try block.
        if (entityType != 1)
            return ServiceResult<VRSVersion>.Fail("Bu içerik tipi için versiyonlama henüz desteklenmiyor.", Messages.Error);

        try
        {
            var snapshot = await _pageSnapshotBuilder.BuildAsync(entityId);

            // Ignoring reference loops drops back-references in the snapshot graph instead of
            // throwing. Property names are written in camelCase.
            var serializerSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore,
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
            };
            var snapshotJson = Newtonsoft.Json.JsonConvert.SerializeObject(snapshot, serializerSettings);

            // DefaultIfEmpty makes Max return 0 when the entity has no versions, so the first
            // version is 1. The maximum spans every source, so with rows 1 to 5 from any sources
            // the next is 6.
            var latestVersion = _versionRepository
                .GetList(x => x.VRS_EntityType == entityType && x.VRS_EntityID == entityId)
                .Select(x => x.VRS_Version)
                .DefaultIfEmpty()
                .Max();

            var newVersion = latestVersion + 1;

            var entity = new VRSVersion
            {
                VRS_EntityType = entityType,
                VRS_EntityID = entityId,
                VRS_Version = newVersion,
                VRS_Source = source,
                VRS_Label = label,
                VRS_Object = snapshotJson,
                VRS_Note = note,
                VRS_UserID = userId,
                VRS_CreateDate = DateTime.Now
            };

            await _versionRepository.AddAsync(entity);

            // Bu source için 30'dan fazla varsa en eskilerini sil
            var allForSource = _versionRepository
                .GetList(x => x.VRS_EntityType == entityType &&
                              x.VRS_EntityID == entityId &&
                              x.VRS_Source == source)
                .OrderByDescending(x => x.VRS_Version)
                .ToList();

            // The new row has the highest number in its source, so it sorts first and is never
            // pruned. With 31 rows, Skip(30) leaves only the lowest-numbered row, and that row is
            // deleted.
            if (allForSource.Count > MaxVersionsPerEntitySource)
            {
                var toDelete = allForSource.Skip(MaxVersionsPerEntitySource);
                foreach (var old in toDelete)
                    await _versionRepository.DeleteAsync(old);
            }

            return ServiceResult<VRSVersion>.Ok(entity, Messages.Added);
        }
        catch (Exception ex)
        {
            // Any failure in building, saving or pruning comes back as a Fail result carrying the
            // exception's message. A row already added stays in place.
            return ServiceResult<VRSVersion>.Fail(ex.Message, Messages.Error);
        }
    }

    /// <summary>
    /// Rows come back highest version first across all sources; no rows still gives an Ok result
    /// with an empty list.
    /// </summary>
    public ServiceResult<List<VRSVersion>> GetVersionList(int entityType, int entityId)
    {
        var list = _versionRepository
            .GetList(x => x.VRS_EntityType == entityType && x.VRS_EntityID == entityId)
            .OrderByDescending(x => x.VRS_Version)
            .ToList();

        return ServiceResult<List<VRSVersion>>.Ok(list, Messages.Success);
    }

    /// <summary>
    /// A missing id yields Fail with a not-found message and a null second argument.
    /// </summary>
    public ServiceResult<VRSVersion> GetVersionById(int vrsId)
    {
        var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
        if (version is null)
            return ServiceResult<VRSVersion>.Fail(Messages.ContentNotFound, null);

        return ServiceResult<VRSVersion>.Ok(version, Messages.Success);
    }

    /// <summary>
    /// Deleting does not renumber the remaining rows. Removing version 6 of rows 1 to 6 means the
    /// next create gets 6 again, since numbering uses the current maximum plus one.
    /// </summary>
    public async Task<ServiceResult<bool>> DeleteVersionAsync(int vrsId)
    {
        var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
        if (version is null)
            return ServiceResult<bool>.Fail(Messages.ContentNotFound, null);

        await _versionRepository.DeleteAsync(version);
        return ServiceResult<bool>.Ok(true, Messages.Delete);
    }

    /// <summary>
    /// A null label clears the existing label; the whole loaded row is then saved through
    /// UpdateAsync.
    /// </summary>
    public async Task<ServiceResult<bool>> UpdateLabelAsync(int vrsId, string? label)
    {
        var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
        if (version is null)
            return ServiceResult<bool>.Fail(Messages.ContentNotFound, null);

        version.VRS_Label = label;
        await _versionRepository.UpdateAsync(version);
        return ServiceResult<bool>.Ok(true, Messages.Update);
    }
}
