/*
 * Rebuilds a page from the JSON snapshot stored in a version row, in one of two ways. The staging
 * path flattens the snapshot's nested containers and components and checks that any IDs it must
 * re-create are free. It then updates, re-inserts or deactivates rows against a fresh
 * DashboardContext inside one transaction and records the result through the version service. The
 * prod path sends the same flattened data to the remote sync endpoints one request at a time. It
 * then asks the remote side to deactivate IDs the local database still holds for the page, and
 * gathers every failed call into one message. Both paths share the recursive flatteners and the
 * quote-unescaping and date-parsing helpers.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using static Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using static Entities.Dtos.PPage;
using static Entities.Dtos.PPcom;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Holds no per-call state; each rollback opens its own DashboardContext, so the injected
    /// services are the only shared members.
    /// </summary>
    public class RollbackManager : IRollbackManager
    {
        private readonly IVersionRepository _versionRepository;
        private readonly IVersionService _versionService;
        private readonly IPublishSyncClient _publishSyncClient;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;

        public RollbackManager(
            IVersionRepository versionRepository,
            IVersionService versionService,
            IPublishSyncClient publishSyncClient,
            IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _versionRepository = versionRepository;
            _versionService = versionService;
            _publishSyncClient = publishSyncClient;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
        }

        public async Task<ServiceResult<VRSVersion>> RollbackToPreprodAsync(int vrsId, int userId)
        {
            // Both rollback methods start the same way: load the version row, accept only entity
            // type 1, and deserialize its VRS_Object text.
            var version = _versionRepository.Get(x => x.VRS_ID == vrsId);
            if (version == null)
            {
                return ServiceResult<VRSVersion>.Fail(Messages.ContentNotFound);
            }

            if (version.VRS_EntityType != 1) // 1 = Page
            {
                return ServiceResult<VRSVersion>.Fail("Bu içerik tipi için preprod rollback henüz desteklenmiyor.");
            }

            PageSnapshotModel? snapshot;
            try
            {
                // Newtonsoft raises JsonException on malformed text, which the catch turns into a
                // failed result instead of letting it escape.
                snapshot = JsonConvert.DeserializeObject<PageSnapshotModel>(version.VRS_Object);
            }
            catch (Exception ex)
            {
                return ServiceResult<VRSVersion>.Fail("Versiyon verisi okunamadı: " + ex.Message);
            }

            // VRS_EntityID names the page being restored; every current-row query below is scoped
            // by this ID.
            var pageId = version.VRS_EntityID;
            // Containers are flattened depth-first, and then each container's component tree is
            // flattened too. As a result, flatPcoms holds components at every nesting level, not
            // only the ones directly under a container.
            var flatContainers = FlattenContainers(snapshot.Containers);
            var flatPcoms = flatContainers.SelectMany(c => FlattenPcoms(c.Pcoms)).ToList();

            using var context = new DashboardContext();

            var page = await context.PAG_PAGE.FindAsync(pageId);
            if (page == null)
            {
                return ServiceResult<VRSVersion>.Fail("Sayfa bulunamadı id: " + pageId);
            }

            // These ID lists are read before any change is made. Later they decide, for each
            // snapshot item, whether it is updated in place or inserted anew, and which current
            // rows are deactivated.
            var currentContainerIds = await context.CON_CONTAINER
                .Where(x => x.CON_PageID == pageId)
                .Select(x => x.CON_ID)
                .ToListAsync();

            var currentPcomIds = await context.PCOM_PAGE_COMPONENT
                .Where(x => x.PCOM_PageID == pageId)
                .Select(x => x.PCOM_ID)
                .ToListAsync();

            // 1) ID çakışma ön-kontrolü: hedef ID'lerde sayfaya ait olmayan satır varsa dur.
            var conflicts = new List<string>();

            // Snapshot IDs that the page no longer owns must be inserted again with the same ID.
            // For example, if the snapshot has containers 10, 11 and 12 and the page now owns 10
            // and 11, only 12 lands here.
            var containersToReinsert = flatContainers
                .Select(c => c.Id)
                .Except(currentContainerIds)
                .ToList();

            var pcomsToReinsert = flatPcoms
                .Select(p => p.id)
                .Except(currentPcomIds)
                .ToList();

            foreach (var id in containersToReinsert)
            {
                // An ID to be re-inserted that already exists anywhere in the table must belong to
                // another page. Inserting it would collide with that row, so it is recorded as a
                // conflict rather than touched.
                if (await context.CON_CONTAINER.AnyAsync(x => x.CON_ID == id))
                    conflicts.Add($"Container#{id}");
            }
            foreach (var id in pcomsToReinsert)
            {
                if (await context.PCOM_PAGE_COMPONENT.AnyAsync(x => x.PCOM_ID == id))
                    conflicts.Add($"Pcom#{id}");
            }

            // All conflicts are gathered before anything is written, so the caller gets the full
            // list in one message under the ID_CONFLICT code and the database stays unchanged.
            if (conflicts.Any())
            {
                return ServiceResult<VRSVersion>.Fail(
                    "ID çakışması tespit edildi, rollback iptal edildi: " + string.Join(", ", conflicts),
                    "ID_CONFLICT");
            }

            // 2) Atomik DB yazımı: tüm güncelle + insert tek transaction'da.
            await using (var transaction = await context.Database.BeginTransactionAsync())
            {
                try
                {
                    // Changes to the tracked page and container entities stay in memory until
                    // SaveChangesAsync. The raw SQL inserts, in contrast, run at once on the same
                    // connection and transaction.
                    ApplyPageFields(page, snapshot.Page);

                    // flatContainers is in parent-first order, so a parent container is written
                    // before its sub-containers are.
                    foreach (var c in flatContainers)
                    {
                        if (currentContainerIds.Contains(c.Id))
                        {
                            var entity = await context.CON_CONTAINER.FindAsync(c.Id);
                            entity.CON_Name = Unescape(c.Name);
                            entity.CON_Slug = c.Slug;
                            entity.CON_CSS = c.CSS;
                            entity.CON_Order = c.Order;
                            entity.CON_ParentID = c.ParentID;
                            entity.CON_Status = c.Status;
                        }
                        else
                        {
                            // IDENTITY_INSERT is switched on only around this statement so the row
                            // gets back its snapshot ID instead of a new identity value. The
                            // interpolated values are sent as SQL parameters, not pasted into the
                            // text.
                            await context.Database.ExecuteSqlInterpolatedAsync($@"
SET IDENTITY_INSERT [dbo].[CON_CONTAINER] ON;
INSERT INTO [dbo].[CON_CONTAINER] ([CON_ID],[CON_PageID],[CON_CreateDate],[CON_Order],[CON_Name],[CON_Slug],[CON_Status],[CON_ParentID],[CON_CSS])
VALUES ({c.Id},{pageId},{c.CreateDate},{c.Order},{Unescape(c.Name)},{c.Slug},{c.Status},{c.ParentID},{c.CSS});
SET IDENTITY_INSERT [dbo].[CON_CONTAINER] OFF;");
                        }
                    }

                    // Bu sayfaya ait ama snapshot'ta olmayan mevcut container'lar pasifleştirilir
                    var containersToRemove = currentContainerIds.Except(flatContainers.Select(c => c.Id)).ToList();

                    // A container that the page owns but the snapshot lacks is deactivated rather
                    // than deleted, by setting its status to 0. Every component whose
                    // PCOM_ContainerID points at it gets status 0 as well, whatever page that
                    // component is on.
                    foreach (var id in containersToRemove)
                    {
                        var subPcoms = await context.PCOM_PAGE_COMPONENT
                            .Where(x => x.PCOM_ContainerID == id)
                            .ToListAsync();
                        foreach (var sp in subPcoms)
                        {
                            sp.PCOM_Status = 0;
                        }

                        var entity = await context.CON_CONTAINER.FindAsync(id);
                        if (entity != null)
                        {
                            entity.CON_Status = 0;
                        }
                    }

                    // This first save writes the page changes, container updates and container
                    // deactivations before any component is updated or inserted.
                    await context.SaveChangesAsync();

                    foreach (var pcom in flatPcoms)
                    {
                        // Existing components are overwritten field by field from the snapshot. A
                        // component that cannot be found is passed over without an error.
                        if (currentPcomIds.Contains(pcom.id))
                        {
                            var entity = await context.PCOM_PAGE_COMPONENT.FindAsync(pcom.id);
                            if (entity != null)
                            {
                                entity.PCOM_Name = Unescape(pcom.name);
                                entity.PCOM_Order = pcom.order;
                                entity.PCOM_Status = pcom.status;
                                entity.PCOM_ParentID = pcom.parentId;
                                entity.PCOM_Value = Unescape(pcom.value);
                                entity.PCOM_ValueTag = Unescape(pcom.valueTag);
                                entity.PCOM_ValueDate = ParseDate(pcom.valueDate);
                                entity.PCOM_ValueInt = pcom.valueInt;
                                entity.PCOM_Properties = pcom.properties;
                                entity.PCOM_ContainerID = pcom.containerId;
                                entity.PCOM_AnchorId = Unescape(pcom.anchorId);
                            }
                        }
                        else
                        {
                            // A snapshot createDate that is missing or unparsable falls back to
                            // the local current time, because the insert needs a value for
                            // PCOM_CreateDate.
                            var createDate = ParseDate(pcom.createDate) ?? DateTime.Now;
                            await context.Database.ExecuteSqlInterpolatedAsync($@"
SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] ON;
INSERT INTO [dbo].[PCOM_PAGE_COMPONENT] ([PCOM_ID],[PCOM_PageID],[PCOM_ComponentID],[PCOM_CreateDate],[PCOM_Order],[PCOM_Name],[PCOM_Status],[PCOM_ParentID],[PCOM_Value],[PCOM_ValueTag],[PCOM_ValueDate],[PCOM_ValueInt],[PCOM_ContainerID],[PCOM_Properties],[PCOM_AnchorId])
VALUES ({pcom.id},{pageId},{pcom.componentId},{createDate},{pcom.order},{Unescape(pcom.name)},{pcom.status},{pcom.parentId},{Unescape(pcom.value)},{Unescape(pcom.valueTag)},{ParseDate(pcom.valueDate)},{pcom.valueInt},{pcom.containerId},{pcom.properties},{Unescape(pcom.anchorId)});
SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] OFF;");
                        }
                    }

                    // Bu sayfaya ait ama snapshot'ta olmayan mevcut pcom'lar pasifleştirilir
                    var pcomsToRemove = currentPcomIds.Except(flatPcoms.Select(p => p.id)).ToList();

                    // Deactivation runs after the update pass, so an ID present in the snapshot is
                    // never in this list. Only IDs the page owned at the start and the snapshot
                    // omits get status 0.
                    foreach (var id in pcomsToRemove)
                    {
                        var entity = await context.PCOM_PAGE_COMPONENT.FindAsync(id);
                        if (entity != null)
                        {
                            entity.PCOM_Status = 0;
                        }
                    }

                    await context.SaveChangesAsync();
                    // The commit is reached only if every raw insert and both saves succeed. Any
                    // exception rolls everything back and returns a failure under the
                    // Messages.Error code.
                    await transaction.CommitAsync();
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    return ServiceResult<VRSVersion>.Fail("Rollback sırasında hata oluştu: " + ex.Message, Messages.Error);
                }
            }

            // 3) Rollback'i yeni bir versiyon olarak kayıt et
            return await _versionService.CreateVersionAsync(1, pageId, 0, userId, null, $"Rollback from version {version.VRS_Version}");
        }

        /// <summary>
        /// Depth-first pre-order walk over SubContainers. For A{B{C}}, D the result is A, B, C, D.
        /// A null input or a null child list yields an empty list instead of throwing.
        /// </summary>
        private static List<PageSnapshotContainer> FlattenContainers(IEnumerable<PageSnapshotContainer>? containers)
        {
            var result = new List<PageSnapshotContainer>();
            if (containers == null) return result;

            foreach (var c in containers)
            {
                result.Add(c);
                result.AddRange(FlattenContainers(c.SubContainers));
            }
            return result;
        }

        /// <summary>
        /// Same pre-order walk over subPcomModels. Each component is added before its descendants,
        /// so a parent always comes before its children in the result.
        /// </summary>
        private static List<PcomModel> FlattenPcoms(IEnumerable<PcomModel>? pcoms)
        {
            var result = new List<PcomModel>();
            if (pcoms == null) return result;

            foreach (var p in pcoms)
            {
                result.Add(p);
                result.AddRange(FlattenPcoms(p.subPcomModels));
            }
            return result;
        }

        private static void ApplyPageFields(Page page, PageModel model)
        {
            // Text fields go through Unescape, while slugs, links and IDs are copied as stored.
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
            // The languages collection is stored back as a JSON string, and a null collection
            // clears the column.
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
            // The modify date is set to the restore time, not taken from the snapshot.
            page.PAG_ModifyDate = DateTime.Now;
            // An online or offline date that is missing or unparsable becomes null, clearing that
            // schedule on the page.
            page.PAG_OnlineDate = ParseDate(model.onlineDate);
            page.PAG_OfflineDate = ParseDate(model.offlineDate);
        }

        private static string? Unescape(string? value)
        {
            // Turns doubled single quotes back into single ones, so it''s becomes it's. Null and
            // empty strings are returned unchanged.
            return string.IsNullOrEmpty(value) ? value : value.Replace("''", "'");
        }

        private static DateTime? ParseDate(string? value)
        {
            if (string.IsNullOrEmpty(value)) return null;
            // Parsing follows the current culture's rules; text that does not parse becomes null
            // instead of throwing.
            return DateTime.TryParse(value, out var dt) ? dt : null;
        }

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

            PageSnapshotModel? snapshot;
            try
            {
                snapshot = JsonConvert.DeserializeObject<PageSnapshotModel>(version.VRS_Object);
            }
            catch (Exception ex)
            {
                return ServiceResult<bool>.Fail("Versiyon verisi okunamadı: " + ex.Message);
            }

            var pageId = version.VRS_EntityID;

            // The remote URL and credentials are read once and reused for every sync call below.
            var remote = _remoteServerSettingsProvider.Get();
            var publishUsername = remote.NextCmsUsername;
            var publishPassword = remote.NextCmsPassword;
            var nextServer = remote.NextCmsUrl;

            // Unlike the staging path, nothing here runs in a transaction. Each call stands alone,
            // and a failure is only recorded before the next call goes ahead.
            var failures = new List<string>();

            // 1) Sayfa alanları
            var pageResult = TryParseSyncResult(_publishSyncClient.Post(
                nextServer + "/publish/syncpage",
                snapshot.Page,
                userToken: "",
                username: publishUsername,
                password: publishPassword));
            if (!pageResult.Item1)
            {
                failures.Add("Sayfa senkronizasyonu başarısız: " + pageResult.Item2);
            }

            // 2) Container'lar (düzleştirilmiş sırayla: parent önce)
            var flatContainers = FlattenContainers(snapshot.Containers);
            foreach (var container in flatContainers)
            {
                var containerModel = new PContainerModel
                {
                    Id = container.Id,
                    PageId = container.PageId,
                    Order = container.Order,
                    Name = container.Name,
                    Slug = container.Slug,
                    Status = container.Status,
                    ParentID = container.ParentID,
                    CSS = container.CSS,
                    CreateDate = container.CreateDate.ToString("yyyy-MM-dd HH:mm:ss")
                };

                var containerResult = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/synccontainer",
                    containerModel,
                    userToken: "",
                    username: publishUsername,
                    password: publishPassword));
                if (!containerResult.Item1)
                {
                    failures.Add($"Container#{container.Id} senkronizasyonu başarısız: {containerResult.Item2}");
                }
            }

            // 3) Pcom'lar (container'ların doğrudan pcom'ları)
            var flatPcoms = flatContainers.SelectMany(c => c.Pcoms).ToList();
            foreach (var pcom in flatPcoms)
            {
                var pcomResult = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/syncpcom",
                    pcom,
                    userToken: "",
                    username: publishUsername,
                    password: publishPassword));
                if (!pcomResult.Item1)
                {
                    failures.Add($"Pcom#{pcom.id} ({pcom.name}) senkronizasyonu başarısız: {pcomResult.Item2}");
                }
            }

            // 4) Snapshot'ta olmayan container/pcom'ları hedef sunucuda pasifleştir.
            using var context = new DashboardContext();

            var currentContainerIds = await context.CON_CONTAINER
                .Where(x => x.CON_PageID == pageId)
                .Select(x => x.CON_ID)
                .ToListAsync();

            var currentPcomIds = await context.PCOM_PAGE_COMPONENT
                .Where(x => x.PCOM_PageID == pageId)
                .Select(x => x.PCOM_ID)
                .ToListAsync();

            var containersToRemove = currentContainerIds
                .Except(flatContainers.Select(c => c.Id))
                .ToList();

            foreach (var id in containersToRemove)
            {
                // A removal request sets only the ID, the page ID and status 0; every other field
                // keeps its default value.
                var removeContainerModel = new PContainerModel
                {
                    Id = id,
                    PageId = pageId,
                    Status = 0
                };

                var removeContainerResult = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/synccontainer",
                    removeContainerModel,
                    userToken: "",
                    username: publishUsername,
                    password: publishPassword));
                if (!removeContainerResult.Item1)
                {
                    failures.Add($"Container#{id} prod'dan kaldırılamadı: {removeContainerResult.Item2}");
                }
            }

            var pcomsToRemove = currentPcomIds
                .Except(FlattenPcoms(flatPcoms).Select(p => p.id).ToHashSet())
                .ToList();

            foreach (var id in pcomsToRemove)
            {
                var removePcomModel = new PcomModel
                {
                    id = id,
                    pageId = pageId,
                    status = 0
                };

                var removePcomResult = TryParseSyncResult(_publishSyncClient.Post(
                    nextServer + "/publish/syncpcom",
                    removePcomModel,
                    userToken: "",
                    username: publishUsername,
                    password: publishPassword));
                if (!removePcomResult.Item1)
                {
                    failures.Add($"Pcom#{id} prod'dan kaldırılamadı: {removePcomResult.Item2}");
                }
            }

            // All failures are joined with spaces into one message under PROD_SYNC_PARTIAL. Calls
            // that succeeded before or after a failure are not undone.
            if (failures.Any())
            {
                return ServiceResult<bool>.Fail(string.Join(" ", failures), "PROD_SYNC_PARTIAL");
            }

            return ServiceResult<bool>.Ok(true, Messages.Success);
        }

        /// <summary>
        /// Sync endpoint'lerinin döndürdüğü {status, error} zarfını ayıklar. Yanıt
        /// boş ya da JSON değilse <c>(false, hata)</c> döner — fırlatmaz.
        /// </summary>
        private static (bool, string) TryParseSyncResult(string? rawResult)
        {
            if (string.IsNullOrEmpty(rawResult))
            {
                return (false, "Sunucudan yanıt alınamadı (boş yanıt).");
            }

            try
            {
                // A body that lacks the status field deserializes with status false. For example,
                // {} gives (false, null) and is counted as a failure.
                var result = JsonConvert.DeserializeObject<SyncResultDto>(rawResult);
                if (result == null)
                {
                    // A body of null text deserializes to a null object, so it is reported as
                    // unparsable together with the raw response.
                    return (false, "Yanıt ayrıştırılamadı: " + rawResult);
                }

                return (result.status, result.error);
            }
            catch (Exception ex)
            {
                return (false, "Yanıt ayrıştırılamadı: " + ex.Message + " — ham yanıt: " + rawResult);
            }
        }

        /// <summary>
        /// Mirrors the status and error envelope returned by the sync endpoints. Only these two
        /// fields are read; any others in the response are ignored.
        /// </summary>
        private class SyncResultDto
        {
            public bool status { get; set; }
            public string? error { get; set; }
        }
    }
}
