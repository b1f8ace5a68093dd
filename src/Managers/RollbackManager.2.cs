/*
 * Restores a page from a stored version snapshot, either into the local dashboard database
 * (preprod) or by pushing it to a remote publish server (prod). Both paths load the version row
 * through the repository and accept only entity type 1. They deserialize its JSON into a page plus
 * a tree of containers and components, and flatten those trees with the recursive helpers. The
 * preprod path diffs snapshot IDs against the page's current rows and refuses when a missing ID is
 * taken elsewhere. It then updates rows, re-inserts them with their original IDs, or sets their
 * status to zero inside one transaction, and finally records a new version. The prod path posts
 * each item to sync endpoints, collects every failure rather than stopping, and reports a partial
 * result.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PPcom;
using Entities.Dtos.PPage;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Config;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Uses the injected repository, version service and sync client, but opens its own
    /// DashboardContext on each call for the database work.
    /// </summary>
    public class RollbackManager : IRollbackManager
    {
        private readonly IVersionRepository _versionRepository;
        private readonly Interfaces.Services.IVersionService _versionService;
        private readonly IPublishSyncClient _publishSyncClient;
        /// <summary>
        /// Bound once in the constructor from the "BaseConfig" section; it supplies the prod server
        /// base URL and the credentials sent with every sync post.
        /// </summary>
        private readonly BaseConfig _baseConfig;

        public RollbackManager(
            IVersionRepository versionRepository,
            Interfaces.Services.IVersionService versionService,
            IPublishSyncClient publishSyncClient,
            IConfiguration configuration)
        {
            _versionRepository = versionRepository;
            _versionService = versionService;
            _publishSyncClient = publishSyncClient;
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
        }

        /// <summary>
        /// Returns the version created after a successful restore. If the version, page or IDs do
        /// not check out, or any write fails inside the transaction, it returns a failed result and
        /// leaves the database unchanged.
        /// </summary>
        public async Task<ServiceResult<VRSVersion>> RollbackToPreprodAsync(int vrsId, int userId)
        {
            var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
            if (version == null)
            {
                return ServiceResult<VRSVersion>.Fail(Messages.ContentNotFound);
            }

            // Only page snapshots (entity type 1) are handled; every other type fails before
            // deserialization.
            if (version.VRS_EntityType != 1)
            {
                return ServiceResult<VRSVersion>.Fail("Bu içerik tipi için preprod rollback henüz desteklenmiyor.");
            }

            PageSnapshotModel snapshot;
            try
            {
                snapshot = JsonConvert.DeserializeObject<PageSnapshotModel>(version.VRS_Object);
            }
            catch (Exception ex)
            {
                return ServiceResult<VRSVersion>.Fail($"Versiyon verisi okunamadı: {ex.Message}");
            }

            var pageId = version.VRS_EntityID;

            // Containers are flattened depth-first with each parent before its children, and each
            // container's components, including nested sub-components, are flattened the same way,
            // so later loops see every node as one flat list.
            var flatContainers = FlattenContainers(snapshot.Containers);
            var flatPcoms = flatContainers.SelectMany(c => FlattenPcoms(c.Pcoms)).ToList();

            using var context = new DashboardContext();

            var page = await context.PAG_PAGE.FindAsync(pageId);
            if (page == null)
            {
                return ServiceResult<VRSVersion>.Fail("Sayfa bulunamadı id: " + pageId);
            }

            // These current IDs are read before the transaction and decide every later choice
            // between update, insert and setting status to zero.
            var currentContainerIds = await context.CON_CONTAINER
                .Where(x => x.CON_PageID == pageId)
                .Select(x => x.CON_ID)
                .ToListAsync();

            var currentPcomIds = await context.PCOM_PAGE_COMPONENT
                .Where(x => x.PCOM_PageID == pageId)
                .Select(x => x.PCOM_ID)
                .ToListAsync();

            var snapshotContainerIds = flatContainers.Select(c => c.Id).ToList();
            var snapshotPcomIds = flatPcoms.Select(p => p.id).ToList();

            // IDs in the snapshot but no longer on this page must be re-inserted. Example:
            // snapshot containers {12, 15}, page now holds {12, 20}; 15 is inserted, 12 updated,
            // and 20 later gets status 0.
            var containerIdsToInsert = snapshotContainerIds.Except(currentContainerIds).ToList();
            var pcomIdsToInsert = snapshotPcomIds.Except(currentPcomIds).ToList();

            // An ID to re-insert that already exists anywhere in the table belongs to another
            // page, and inserting it with its original identity would clash. All such IDs are
            // gathered and the rollback is refused with code ID_CONFLICT before anything is
            // written.
            var idConflicts = new System.Collections.Generic.List<string>();
            foreach (var id in containerIdsToInsert)
            {
                if (await context.CON_CONTAINER.AnyAsync(x => x.CON_ID == id))
                    idConflicts.Add($"Container#{id}");
            }
            foreach (var id in pcomIdsToInsert)
            {
                if (await context.PCOM_PAGE_COMPONENT.AnyAsync(x => x.PCOM_ID == id))
                    idConflicts.Add($"Pcom#{id}");
            }

            if (idConflicts.Any())
            {
                return ServiceResult<VRSVersion>.Fail(
                    "ID çakışması tespit edildi, rollback iptal edildi: " + string.Join(", ", idConflicts),
                    "ID_CONFLICT");
            }

            // Everything up to the commit runs in one transaction, so tracked edits and raw-SQL
            // inserts either all land or all roll back.
            await using var transaction = await context.Database.BeginTransactionAsync();
            try
            {
                ApplyPageFields(page, snapshot.Page);

                foreach (var c in flatContainers)
                {
                    if (currentContainerIds.Contains(c.Id))
                    {
                        // FindAsync returns the tracked entity, so these assignments are written
                        // by the next SaveChangesAsync.
                        var existing = await context.CON_CONTAINER.FindAsync(c.Id);
                        existing.CON_Name = Unescape(c.Name);
                        existing.CON_Slug = c.Slug;
                        existing.CON_CSS = c.CSS;
                        existing.CON_Order = c.Order;
                        existing.CON_ParentID = c.ParentID;
                        existing.CON_Status = c.Status;
                    }
                    else
                    {
                        // Raw SQL with IDENTITY_INSERT keeps the row's original ID.
                        // ExecuteSqlInterpolatedAsync sends the interpolated values as parameters
                        // and runs the statement immediately, not at SaveChangesAsync.
                        await context.Database.ExecuteSqlInterpolatedAsync($@"
SET IDENTITY_INSERT [dbo].[CON_CONTAINER] ON;
INSERT INTO [dbo].[CON_CONTAINER] ([CON_ID],[CON_PageID],[CON_CreateDate],[CON_Order],[CON_Name],[CON_Slug],[CON_Status],[CON_ParentID],[CON_CSS])
VALUES ({c.Id},{pageId},{c.CreateDate},{c.Order},{Unescape(c.Name)},{c.Slug},{c.Status},{c.ParentID},{c.CSS});
SET IDENTITY_INSERT [dbo].[CON_CONTAINER] OFF;");
                    }
                }

                // Containers absent from the snapshot are not deleted; they and every component
                // pointing at them get status 0.
                var containerIdsToShadowDelete = currentContainerIds.Except(snapshotContainerIds).ToList();

                foreach (var id in containerIdsToShadowDelete)
                {
                    var comps = await context.PCOM_PAGE_COMPONENT
                        .Where(x => x.PCOM_ContainerID == id)
                        .ToListAsync();
                    foreach (var c in comps) c.PCOM_Status = 0;
                    var existing = await context.CON_CONTAINER.FindAsync(id);
                    if (existing != null) existing.CON_Status = 0;
                }

                // Writes the page, container and status-zero edits inside the transaction before
                // the component pass starts issuing its own immediate raw inserts.
                await context.SaveChangesAsync();

                foreach (var p in flatPcoms)
                {
                    // A component set to status 0 above because its old container was dropped is
                    // the same tracked instance here. If it appears in the snapshot, its status
                    // and container are overwritten with the snapshot values.
                    if (currentPcomIds.Contains(p.id))
                    {
                        var existing = await context.PCOM_PAGE_COMPONENT.FindAsync(p.id);
                        if (existing != null)
                        {
                            existing.PCOM_Name = Unescape(p.name);
                            existing.PCOM_Order = p.order;
                            existing.PCOM_Status = p.status;
                            existing.PCOM_ParentID = p.parentId;
                            existing.PCOM_Value = Unescape(p.value);
                            existing.PCOM_ValueTag = Unescape(p.valueTag);
                            existing.PCOM_ValueDate = ParseDate(p.valueDate);
                            existing.PCOM_ValueInt = p.valueInt;
                            existing.PCOM_Properties = p.properties;
                            existing.PCOM_ContainerID = p.containerId;
                        }
                    }
                    else
                    {
                        // A missing or unparsable creation date in the snapshot falls back to the
                        // current local time.
                        var createDate = ParseDate(p.createDate) ?? DateTime.Now;
                        await context.Database.ExecuteSqlInterpolatedAsync($@"
SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] ON;
INSERT INTO [dbo].[PCOM_PAGE_COMPONENT] ([PCOM_ID],[PCOM_PageID],[PCOM_ComponentID],[PCOM_CreateDate],[PCOM_Order],[PCOM_Name],[PCOM_Status],[PCOM_ParentID],[PCOM_Value],[PCOM_ValueTag],[PCOM_ValueDate],[PCOM_ValueInt],[PCOM_ContainerID],[PCOM_Properties])
VALUES ({p.id},{pageId},{p.componentId},{createDate},{p.order},{Unescape(p.name)},{p.status},{p.parentId},{Unescape(p.value)},{Unescape(p.valueTag)},{ParseDate(p.valueDate)},{p.valueInt},{p.containerId},{p.properties});
SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] OFF;");
                    }
                }

                // Page components missing from the snapshot get status 0, the same treatment as
                // dropped containers.
                var pcomIdsToShadowDelete = currentPcomIds.Except(snapshotPcomIds).ToList();
                foreach (var id in pcomIdsToShadowDelete)
                {
                    var existing = await context.PCOM_PAGE_COMPONENT.FindAsync(id);
                    if (existing != null) existing.PCOM_Status = 0;
                }

                await context.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                // Undoes both the saved tracked edits and the raw inserts, then returns the error
                // text with the Messages.Error code instead of throwing.
                await transaction.RollbackAsync();
                return ServiceResult<VRSVersion>.Fail("Rollback sırasında hata oluştu: " + ex.Message, Messages.Error);
            }

            // Runs only after the commit and records the restored state as a new version whose
            // note names the source version number. That service's result is returned unchanged.
            return await _versionService.CreateVersionAsync(
                1,
                pageId,
                0,
                userId,
                null,
                $"Rollback from version {version.VRS_Version}");
        }

        /// <summary>
        /// Pushes the snapshot to the prod server and only reads the local database, to find
        /// current IDs. Returns Ok(true) only when every post succeeded.
        /// </summary>
        public async Task<ServiceResult<bool>> RollbackToProdAsync(int vrsId, int userId)
        {
            var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
            if (version == null)
            {
                return ServiceResult<bool>.Fail(Messages.ContentNotFound);
            }

            if (version.VRS_EntityType != 1)
            {
                return ServiceResult<bool>.Fail("Bu içerik tipi için prod rollback henüz desteklenmiyor.");
            }

            PageSnapshotModel snapshot;
            try
            {
                snapshot = JsonConvert.DeserializeObject<PageSnapshotModel>(version.VRS_Object);
            }
            catch (Exception ex)
            {
                return ServiceResult<bool>.Fail("Versiyon verisi okunamadı: " + ex.Message);
            }

            var pageId = version.VRS_EntityID;
            var publishUsername = _baseConfig.UploadPathUsername;
            var publishPassword = _baseConfig.UploadPathPassword;
            var nextServer = _baseConfig.NextServer;

            var failures = new System.Collections.Generic.List<string>();

            // The page is posted first; a failure is recorded, but the container and component
            // posts still run.
            var (pageOk, pageMsg) = TryParseSyncResult(_publishSyncClient.Post(
                nextServer + "/publish/syncpage",
                snapshot.Page,
                publishUsername,
                publishPassword));
            if (!pageOk)
            {
                failures.Add("Sayfa senkronizasyonu başarısız: " + pageMsg);
            }

            var flatContainers = FlattenContainers(snapshot.Containers);
            foreach (var c in flatContainers)
            {
                // Copies the snapshot container into the publish model, formatting its creation
                // date as a "yyyy-MM-dd HH:mm:ss" string.
                var containerModel = new PContainerModel
                {
                    Id = c.Id,
                    PageId = c.PageId,
                    Order = c.Order,
                    Name = c.Name,
                    Slug = c.Slug,
                    Status = c.Status,
                    ParentID = c.ParentID,
                    CSS = c.CSS,
                    CreateDate = c.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")
                };

                var (cOk, cMsg) = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/synccontainer",
                    containerModel,
                    publishUsername,
                    publishPassword));
                if (!cOk)
                {
                    failures.Add($"Container#{c.Id} senkronizasyonu başarısız: {cMsg}");
                }
            }

            // Only each container's top-level components are posted here, each as its whole
            // object.
            var flatPcoms = flatContainers.SelectMany(c => c.Pcoms).ToList();
            foreach (var p in flatPcoms)
            {
                var (pOk, pMsg) = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/syncpcom",
                    p,
                    publishUsername,
                    publishPassword));
                if (!pOk)
                {
                    failures.Add($"Pcom#{p.id} ({p.name}) senkronizasyonu başarısız: {pMsg}");
                }
            }

            // Current IDs come from the local dashboard database, not from the prod server.
            // Removal posts therefore target rows that exist locally but are absent from the
            // snapshot.
            using var context = new DashboardContext();

            var currentContainerIds = await context.CON_CONTAINER
                .Where(x => x.CON_PageID == pageId)
                .Select(x => x.CON_ID)
                .ToListAsync();

            var currentPcomIds = await context.PCOM_PAGE_COMPONENT
                .Where(x => x.PCOM_PageID == pageId)
                .Select(x => x.PCOM_ID)
                .ToListAsync();

            var snapshotContainerIds = flatContainers.Select(c => c.Id).ToList();

            foreach (var id in currentContainerIds.Except(snapshotContainerIds).ToList())
            {
                // A removal is a sync post of a minimal model that carries only the ID, the page
                // ID and status 0.
                var removeContainer = new PContainerModel { Id = id, PageId = pageId, Status = 0 };
                var (ok, msg) = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/synccontainer",
                    removeContainer,
                    publishUsername,
                    publishPassword));
                if (!ok)
                {
                    failures.Add($"Container#{id} prod'dan kaldırılamadı: {msg}");
                }
            }

            // The keep-set includes nested sub-components, so a child posted within its parent is
            // not sent a removal. Example: local components {1, 2, 3} and a snapshot with 1 whose
            // child is 2; only 3 gets a status-0 post.
            var flatPcomIds = FlattenPcoms(flatPcoms).Select(p => p.id).ToHashSet();
            foreach (var id in currentPcomIds.Except(flatPcomIds).ToList())
            {
                var removePcom = new PcomModel { id = id, pageId = pageId, status = 0 };
                var (ok, msg) = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/syncpcom",
                    removePcom,
                    publishUsername,
                    publishPassword));
                if (!ok)
                {
                    failures.Add($"Pcom#{id} prod'dan kaldırılamadı: {msg}");
                }
            }

            // All collected messages are joined with spaces into one failed result with code
            // PROD_SYNC_PARTIAL; posts that already succeeded stay applied.
            if (failures.Any())
            {
                return ServiceResult<bool>.Fail(
                    string.Join(" ", failures),
                    "PROD_SYNC_PARTIAL");
            }

            return ServiceResult<bool>.Ok(true, Messages.Success);
        }

        /// <summary>
        /// Depth-first pre-order walk through SubContainers; a null list at any level adds nothing
        /// instead of throwing.
        /// </summary>
        private static System.Collections.Generic.List<PageSnapshotContainer> FlattenContainers(System.Collections.Generic.IEnumerable<PageSnapshotContainer> containers)
        {
            var result = new System.Collections.Generic.List<PageSnapshotContainer>();
            if (containers == null)
            {
                return result;
            }
            foreach (var c in containers)
            {
                result.Add(c);
                result.AddRange(FlattenContainers(c.SubContainers));
            }
            return result;
        }

        /// <summary>
        /// Same pre-order walk over subPcomModels. For component 1 with children 2 and 3, where 2
        /// has child 4, the order is 1, 2, 4, 3.
        /// </summary>
        private static System.Collections.Generic.List<PcomModel> FlattenPcoms(System.Collections.Generic.IEnumerable<PcomModel> pcoms)
        {
            var result = new System.Collections.Generic.List<PcomModel>();
            if (pcoms == null)
            {
                return result;
            }
            foreach (var p in pcoms)
            {
                result.Add(p);
                result.AddRange(FlattenPcoms(p.subPcomModels));
            }
            return result;
        }

        /// <summary>
        /// Copies the snapshot page onto the tracked entity. Free-text fields are unescaped, the
        /// languages list is stored as a JSON string (or null), and dates that do not parse become
        /// null.
        /// </summary>
        private static void ApplyPageFields(Page page, PageModel model)
        {
            page.PAG_Title = Unescape(model.title);
            page.PAG_Slug = model.slug;
            page.PAG_TypeID = model.typeId;
            page.PAG_ParentID = model.parentId;
            page.PAG_SitemapParentID = model.sitemapParentId;
            page.PAG_Metadescription = Unescape(model.metaDescription);
            page.PAG_Metatag = Unescape(model.metaTag);
            page.PAG_Metatitle = Unescape(model.metaTitle);
            page.PAG_ExtraMetaTag = Unescape(model.metaExtraTag);
            page.PAG_Link = model.link;
            page.PAG_OldSlug = model.oldSlug;
            page.PAG_CssClass = Unescape(model.cssClass);
            page.PAG_Lang = model.lang;
            page.PAG_Language = model.languages != null ? JsonConvert.SerializeObject(model.languages) : null;
            page.PAG_Order = model.order;
            page.PAG_Version = model.version;
            page.PAG_PublishStatus = model.publishStatus;
            page.PAG_Status = model.status;
            page.PAG_ShowInSearch = model.showinsearch;
            page.PAG_ShowInSitemap = model.showinsitemap;
            page.PAG_MetaIndex = model.metaindex;
            page.PAG_MetaFollow = model.metafollow;
            page.PAG_RedirectUrl = model.redirectUrl;
            page.PAG_RedirectStatusCode = model.redirectStatusCode;
            // The modification date is the time of the restore, not a value taken from the
            // snapshot.
            page.PAG_ModifyDate = DateTime.Now;
            page.PAG_OnlineDate = ParseDate(model.onlineDate);
            page.PAG_OfflineDate = ParseDate(model.offlineDate);
        }

        /// <summary>
        /// Collapses each doubled single quote into one, so "it''s" becomes "it's"; null and empty
        /// strings pass through unchanged.
        /// </summary>
        private static string Unescape(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("''", "'");
        }

        /// <summary>
        /// DateTime.TryParse uses the current culture; null, empty or unparsable text gives null
        /// rather than an exception.
        /// </summary>
        private static DateTime? ParseDate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return DateTime.TryParse(value, out var result) ? result : null;
        }

        /// <summary>
        /// Shape of a sync endpoint's JSON reply: a success flag and an optional error message.
        /// </summary>
        private class SyncResultDto
        {
            public bool status { get; set; }
            public string error { get; set; }
        }

        /// <summary>
        /// Maps a raw reply to (ok, error). An empty reply, a body that deserializes to null, or
        /// invalid JSON each count as failure, with the raw body included where available.
        /// Otherwise the reply's own status and error pass through, so error may be null on
        /// success.
        /// </summary>
        private static (bool ok, string error) TryParseSyncResult(string rawResult)
        {
            if (string.IsNullOrEmpty(rawResult))
            {
                return (false, "Sunucudan yanıt alınamadı (boş yanıt).");
            }

            try
            {
                var dto = JsonConvert.DeserializeObject<SyncResultDto>(rawResult);
                if (dto == null)
                {
                    return (false, "Yanıt ayrıştırılamadı: " + rawResult);
                }
                return (dto.status, dto.error);
            }
            catch (Exception ex)
            {
                return (false, "Yanıt ayrıştırılamadı: " + ex.Message + " — ham yanıt: " + rawResult);
            }
        }
    }
}
