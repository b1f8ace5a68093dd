/*
 * Creates and manages stored snapshots, called versions, of content entities. CreateVersionAsync
 * handles pages only: it builds a snapshot through the page snapshot builder and serializes it to
 * camel-case JSON. It numbers the snapshot one above the entity's highest version, saves it, and
 * then deletes versions from the same source beyond the 30 newest. The remaining methods list an
 * entity's versions newest first, or fetch, delete or relabel one version by id, reporting a
 * missing id as a failed ServiceResult.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Builders;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services
{
    public class VersionService : IVersionService
    {
        /// <summary>
        /// The cap is applied per entity and per source value, so one entity can keep up to this
        /// many versions for each source.
        /// </summary>
        const int MaxVersionsPerEntitySource = 30;

        private readonly IVersionRepository _versionRepository;
        private readonly IPageSnapshotBuilder _pageSnapshotBuilder;

        public VersionService(IVersionRepository versionRepository, IPageSnapshotBuilder pageSnapshotBuilder)
        {
            _versionRepository = versionRepository;
            _pageSnapshotBuilder = pageSnapshotBuilder;
        }

        /// <summary>
        /// Any entity type other than page fails at once without touching storage. An exception
        /// thrown in the later steps is caught and returned as a failed result carrying its
        /// message.
        /// </summary>
        public async Task<ServiceResult<VRSVersion>> CreateVersionAsync(int entityType, int entityId, int source, int userId, string label = null, string note = null)
        {
            if (entityType != (int)VRSEntityType.Page)
                return ServiceResult<VRSVersion>.Fail("Bu içerik tipi için versiyonlama henüz desteklenmiyor.", Messages.Error);

            try
            {
                object snapshot = await _pageSnapshotBuilder.BuildAsync(entityId);

                // Ignoring reference loops stops Json.NET from throwing on cyclic navigation
                // properties inside the snapshot.
                string objectJson = JsonConvert.SerializeObject(snapshot, new JsonSerializerSettings
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                    ContractResolver = new CamelCasePropertyNamesContractResolver()
                });

                // Numbering covers all sources, so versions from different sources share one
                // sequence. For example, existing versions 1, 2 and 5 give 6, and an entity with
                // no versions gets 1.
                var versions = _versionRepository.GetList(x => x.VRS_EntityType == entityType && x.VRS_EntityID == entityId);
                int nextVersion = versions.Any() ? versions.Max(x => x.VRS_Version) + 1 : 1;

                var vrsVersion = new VRSVersion
                {
                    VRS_EntityType = entityType,
                    VRS_EntityID = entityId,
                    VRS_Version = nextVersion,
                    VRS_Source = source,
                    VRS_Label = label,
                    VRS_Object = objectJson,
                    VRS_Note = note,
                    VRS_UserID = userId,
                    VRS_CreateDate = DateTime.Now
                };

                // The new version is saved before trimming, so it counts toward the cap for its
                // source.
                await _versionRepository.AddAsync(vrsVersion);

                var allVersions = _versionRepository
                    .GetList(x => x.VRS_EntityType == entityType && x.VRS_EntityID == entityId && x.VRS_Source == source)
                    .OrderByDescending(x => x.VRS_Version)
                    .ToList();

                // Because the list is sorted newest first, skipping 30 leaves only the excess;
                // with 32 versions, the two with the lowest numbers are deleted.
                var overflow = allVersions.Skip(MaxVersionsPerEntitySource).ToList();
                foreach (var old in overflow)
                    await _versionRepository.DeleteAsync(old);

                return ServiceResult<VRSVersion>.Ok(vrsVersion, Messages.Added);
            }
            catch (Exception ex)
            {
                return ServiceResult<VRSVersion>.Fail(ex.Message, Messages.Error);
            }
        }

        /// <summary>
        /// Versions from all sources are returned together, highest number first; an entity with no
        /// versions gives an empty successful list.
        /// </summary>
        public ServiceResult<List<VRSVersion>> GetVersionList(int entityType, int entityId)
        {
            var versions = _versionRepository
                .GetList(x => x.VRS_EntityType == entityType && x.VRS_EntityID == entityId)
                .OrderByDescending(x => x.VRS_Version)
                .ToList();

            return ServiceResult<List<VRSVersion>>.Ok(versions, Messages.Success);
        }

        public ServiceResult<VRSVersion> GetVersionById(int vrsId)
        {
            var vrsVersion = _versionRepository.Get(x => x.VRS_ID == vrsId);

            if (vrsVersion == null)
                return ServiceResult<VRSVersion>.Fail(Messages.ContentNotFound);

            return ServiceResult<VRSVersion>.Ok(vrsVersion, Messages.Success);
        }

        /// <summary>
        /// A missing id fails with ContentNotFound. Deleting leaves a gap in the numbering, because
        /// the next number comes from the highest remaining version, not from a count.
        /// </summary>
        public async Task<ServiceResult<bool>> DeleteVersionAsync(int vrsId)
        {
            var vrsVersion = _versionRepository.Get(x => x.VRS_ID == vrsId);

            if (vrsVersion == null)
                return ServiceResult<bool>.Fail(Messages.ContentNotFound);

            await _versionRepository.DeleteAsync(vrsVersion);
            return ServiceResult<bool>.Ok(true, Messages.Delete);
        }

        /// <summary>
        /// Only the label changes; the stored snapshot JSON, number and source stay as they are.
        /// </summary>
        public async Task<ServiceResult<bool>> UpdateLabelAsync(int vrsId, string label)
        {
            var vrsVersion = _versionRepository.Get(x => x.VRS_ID == vrsId);

            if (vrsVersion == null)
                return ServiceResult<bool>.Fail(Messages.ContentNotFound);

            vrsVersion.VRS_Label = label;
            await _versionRepository.UpdateAsync(vrsVersion);

            return ServiceResult<bool>.Ok(true, Messages.Update);
        }
    }
}
