/*
 * Tests page versioning and rollback against the shared app fixture. Each test builds its own page
 * layout, snapshots it through IVersionService and checks the stored JSON or what IRollbackManager
 * does with it. Preprod rollback is checked by reading the database tables again. Prod rollback is
 * checked through the payloads the fixture's Store records for each sync kind. Error cases use
 * entity ids near int.MaxValue, and prod checks filter by page id, so the tests do not disturb one
 * another while they share data.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another and hands each class the same
    /// AppFixture instance.
    /// </summary>
    [Collection("app")]
    public class VersionRollbackJobTests
    {
        private readonly AppFixture _app;
        public VersionRollbackJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// A page with container "main" holding "side", a block placed in main with a nested title,
        /// and a title placed in side.
        /// </summary>
        private sealed record Layout(int TypeId, Page Page, Container Main, Container Side, PageComponent Block, PageComponent Title, PageComponent SideTitle);

        /// <summary>
        /// Places the "title" component twice: once nested under the block's placement in main with
        /// value "It's", and once directly in side with "side text". Title and SideTitle are
        /// therefore two placements of one component.
        /// </summary>
        private static Layout NewLayout(IServiceScope scope)
        {
            var page = LayoutData.Page(LayoutData.U("versioned"));
            var main = LayoutData.Container(page.PAG_ID, "main");
            var side = LayoutData.Container(page.PAG_ID, "side", main.CON_ID, 2);
            var typeId = LayoutData.Type(scope, "short_text");
            var block = LayoutData.Com(scope, LayoutData.U("block"), typeId);
            var title = LayoutData.Com(scope, "title", typeId, block.COM_ID);
            var blockPcom = LayoutData.Place(scope, page.PAG_ID, main.CON_ID, block);
            return new Layout(typeId, page, main, side, blockPcom,
                LayoutData.Place(scope, page.PAG_ID, main.CON_ID, title, blockPcom, value: "It's"),
                LayoutData.Place(scope, page.PAG_ID, side.CON_ID, title, value: "side text"));
        }

        /// <summary>
        /// Opens its own context outside the DI scope and saves once, so every edit in the lambda
        /// is committed together before the code under test reads the tables.
        /// </summary>
        private static void Change(Action<DashboardContext> change)
        {
            using var db = new DashboardContext();
            change(db);
            db.SaveChanges();
        }

        /// <summary>
        /// Writes a version row straight through the repository with VRS_Version 1. This skips the
        /// service's checks, so the row can hold any entity type or a body that is not valid JSON.
        /// </summary>
        private static VRSVersion Row(IServiceScope scope, int entityType, int entityId, string json)
        {
            var row = new VRSVersion { VRS_EntityType = entityType, VRS_EntityID = entityId, VRS_Version = 1, VRS_Object = json, VRS_CreateDate = DateTime.Now };
            scope.ServiceProvider.GetRequiredService<IVersionRepository>().Add(row);
            return row;
        }

        [Fact]
        public async Task J51_Versions_are_snapshotted_listed_read_labelled_and_deleted()
        {
            // The scope lives for the whole test, so the layout helpers and the service share one
            // set of scoped services.
            using var scope = _app.Scope();
            var service = _app.Get<IVersionService>(scope);
            var layout = NewLayout(scope);

            // Arguments are entity type 1 (page), page id, source 0 and user 2, then label and
            // note, as the assertion on the stored row confirms.
            var first = await service.CreateVersionAsync(1, layout.Page.PAG_ID, 0, 2, "first", "before edits");
            Assert.True(first.Success, first.Message);
            var row = LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_ID == first.Data.VRS_ID)).Single();
            Assert.Equal((1, 0, "first", "before edits", 2), (row.VRS_Version, row.VRS_Source, row.VRS_Label, row.VRS_Note, row.VRS_UserID));
            // In the snapshot, containers holds only top-level containers; side appears under
            // main's subContainers together with its own pcoms.
            var json = JObject.Parse(row.VRS_Object);
            Assert.Equal(layout.Page.PAG_Title, (string)json["page"]["title"]);
            var main = json["containers"].Single();
            Assert.Equal(layout.Side.CON_ID, (int)main["subContainers"].Single()["id"]);
            Assert.Equal(layout.SideTitle.PCOM_ID, (int)main["subContainers"][0]["pcoms"].Single()["id"]);
            // The nested title sits in the block's subPcomModels rather than in main's pcoms. Its
            // value "It's" is stored as "It''s" in the snapshot.
            var nested = main["pcoms"].Single()["subPcomModels"].Single();
            Assert.Equal((layout.Title.PCOM_ID, "It''s", "title"), ((int)nested["id"], (string)nested["value"], (string)nested["componentModel"]["slug"]));

            // Numbers run across sources; the list is newest first.
            var second = await service.CreateVersionAsync(1, layout.Page.PAG_ID, 1, 2);
            Assert.Equal(2, second.Data.VRS_Version);
            // Only the two versions of this page are listed, so the sequence is exactly 2 then 1.
            Assert.Equal(new[] { 2, 1 }, service.GetVersionList(1, layout.Page.PAG_ID).Data.Select(v => v.VRS_Version));
            Assert.Equal("first", service.GetVersionById(first.Data.VRS_ID).Data.VRS_Label);

            Assert.True((await service.UpdateLabelAsync(second.Data.VRS_ID, "published")).Success);
            Assert.True((await service.DeleteVersionAsync(first.Data.VRS_ID)).Success);
            // After relabelling the second version and deleting the first, exactly one row remains
            // for the page, and it carries the new label.
            Assert.Equal(new[] { "published" }, LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_EntityType == 1 && v.VRS_EntityID == layout.Page.PAG_ID).Select(v => v.VRS_Label)));

            // Mistakes: a type other than page, a missing page, an unknown version id.
            Assert.Equal("Bu içerik tipi için versiyonlama henüz desteklenmiyor.", (await service.CreateVersionAsync(2, layout.Page.PAG_ID, 0, 2)).Message);
            // A page id no test creates. The empty-row check that follows shows that a failed
            // create writes nothing.
            const int missing = int.MaxValue - 1;
            Assert.Equal($"Sayfa bulunamadı id: {missing}", (await service.CreateVersionAsync(1, missing, 0, 2)).Message);
            Assert.Empty(LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_EntityID == missing)));
            // Once deleted, the first version's id fails in the same way for read, relabel and a
            // second delete.
            Assert.Equal(Messages.ContentNotFound, service.GetVersionById(first.Data.VRS_ID).Message);
            Assert.Equal(Messages.ContentNotFound, (await service.UpdateLabelAsync(first.Data.VRS_ID, "x")).Message);
            Assert.Equal(Messages.ContentNotFound, (await service.DeleteVersionAsync(first.Data.VRS_ID)).Message);
        }

        [Fact]
        public async Task J51_Only_the_newest_30_versions_of_a_page_and_source_are_kept()
        {
            using var scope = _app.Scope();
            var service = _app.Get<IVersionService>(scope);
            var page = LayoutData.Page(LayoutData.U("busy"));

            // One source-1 version takes number 1. The 31 source-0 versions then take 2 to 32
            // because numbering is shared across sources.
            await service.CreateVersionAsync(1, page.PAG_ID, 1, 2);
            for (var i = 0; i < 31; i++)
                Assert.True((await service.CreateVersionAsync(1, page.PAG_ID, 0, 2)).Success);

            var rows = LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_EntityType == 1 && v.VRS_EntityID == page.PAG_ID)).ToList();
            // Keeping the newest 30 of source 0 drops only version 2 and leaves 3 to 32. Pruning
            // is per source, so source 1's single version 1 survives.
            Assert.Equal(Enumerable.Range(3, 30), rows.Where(v => v.VRS_Source == 0).Select(v => v.VRS_Version).Order());
            Assert.Equal(1, rows.Single(v => v.VRS_Source == 1).VRS_Version);
        }

        [Fact]
        public async Task J52_RollbackToPreprod_restores_fields_reinserts_rows_with_their_ids_and_sets_newer_rows_passive()
        {
            using var scope = _app.Scope();
            var layout = NewLayout(scope);
            var pageId = layout.Page.PAG_ID;
            // The snapshot is taken on the freshly built layout, before any of the changes below.
            var version = (await _app.Get<IVersionService>(scope).CreateVersionAsync(1, pageId, 0, 2)).Data;

            // After the snapshot: the page and main are renamed, side and both titles deleted, a
            // container and a placement added.
            Change(db =>
            {
                db.PAG_PAGE.Find(pageId).PAG_Title = "Changed";
                db.CON_CONTAINER.Find(layout.Main.CON_ID).CON_Name = "renamed";
                db.CON_CONTAINER.Remove(db.CON_CONTAINER.Find(layout.Side.CON_ID));
                db.PCOM_PAGE_COMPONENT.RemoveRange(db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ID == layout.Title.PCOM_ID || x.PCOM_ID == layout.SideTitle.PCOM_ID));
            });
            // This container and placement are created after the snapshot, so the rollback must
            // deactivate them, not delete them.
            var added = LayoutData.Container(pageId, "added");
            var addedPcom = LayoutData.Place(scope, pageId, layout.Main.CON_ID, LayoutData.Com(scope, LayoutData.U("new"), layout.TypeId));

            // User 2 is passed on to the version row that the rollback writes.
            var result = await _app.Get<IRollbackManager>(scope).RollbackToPreprodAsync(version.VRS_ID, 2);
            Assert.True(result.Success, result.Message);
            // The rollback adds its own version, numbered one past the restored one and noted with
            // its source number.
            Assert.Equal(($"Rollback from version {version.VRS_Version}", version.VRS_Version + 1), (result.Data.VRS_Note, result.Data.VRS_Version));

            Assert.Equal(layout.Page.PAG_Title, LayoutData.Rows(db => db.PAG_PAGE.Where(p => p.PAG_ID == pageId)).Single().PAG_Title);
            var containers = LayoutData.Rows(db => db.CON_CONTAINER.Where(c => c.CON_PageID == pageId)).ToDictionary(c => c.CON_ID);
            Assert.Equal(("main", 1), (containers[layout.Main.CON_ID].CON_Name, containers[layout.Main.CON_ID].CON_Status));
            // Side comes back under its old id and under main as its parent, although it had been
            // removed.
            Assert.Equal(("side", layout.Main.CON_ID, 1), (containers[layout.Side.CON_ID].CON_Name, containers[layout.Side.CON_ID].CON_ParentID, containers[layout.Side.CON_ID].CON_Status));
            // Rows that are absent from the snapshot stay in the table with status 0.
            Assert.Equal(0, containers[added.CON_ID].CON_Status);
            var pcoms = LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_PageID == pageId)).ToDictionary(x => x.PCOM_ID);
            // The nested title is reinserted with its original id, parent placement, container and
            // the plain value "It's".
            Assert.Equal(("It's", layout.Block.PCOM_ID, layout.Main.CON_ID, 1), (pcoms[layout.Title.PCOM_ID].PCOM_Value, pcoms[layout.Title.PCOM_ID].PCOM_ParentID, pcoms[layout.Title.PCOM_ID].PCOM_ContainerID, pcoms[layout.Title.PCOM_ID].PCOM_Status));
            Assert.Equal(("side text", layout.Side.CON_ID), (pcoms[layout.SideTitle.PCOM_ID].PCOM_Value, pcoms[layout.SideTitle.PCOM_ID].PCOM_ContainerID));
            Assert.Equal(0, pcoms[addedPcom.PCOM_ID].PCOM_Status);
        }

        [Fact]
        public async Task J52_RollbackToPreprod_refuses_an_id_now_used_by_another_page_and_changes_nothing()
        {
            using var scope = _app.Scope();
            var layout = NewLayout(scope);
            var version = (await _app.Get<IVersionService>(scope).CreateVersionAsync(1, layout.Page.PAG_ID, 0, 2)).Data;
            // A second page takes over side and its placement, so restoring those ids for the
            // first page would collide.
            var other = LayoutData.Page(LayoutData.U("other"));
            Change(db =>
            {
                db.PAG_PAGE.Find(layout.Page.PAG_ID).PAG_Title = "Changed";
                // Moving both rows lets the message list every conflicting id, containers before
                // pcoms.
                db.CON_CONTAINER.Find(layout.Side.CON_ID).CON_PageID = other.PAG_ID;
                db.PCOM_PAGE_COMPONENT.Find(layout.SideTitle.PCOM_ID).PCOM_PageID = other.PAG_ID;
            });

            var result = await _app.Get<IRollbackManager>(scope).RollbackToPreprodAsync(version.VRS_ID, 2);
            Assert.Equal(("ID_CONFLICT", $"ID çakışması tespit edildi, rollback iptal edildi: Container#{layout.Side.CON_ID}, Pcom#{layout.SideTitle.PCOM_ID}"), (result.ErrorCode, result.Message));
            // The title stays "Changed" and no rollback version is added, so the conflict check
            // runs before anything is written.
            Assert.Equal("Changed", LayoutData.Rows(db => db.PAG_PAGE.Where(p => p.PAG_ID == layout.Page.PAG_ID)).Single().PAG_Title);
            Assert.Single(LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_EntityType == 1 && v.VRS_EntityID == layout.Page.PAG_ID)));
        }

        [Fact]
        public async Task J52_J53_Rollbacks_refuse_unknown_versions_other_types_unreadable_snapshots_and_missing_pages()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IRollbackManager>(scope);
            // Entity ids no page has, so other tests' version lists stay as they are.
            var typeTwo = Row(scope, 2, int.MaxValue - 2, "{}").VRS_ID;
            // Each row uses its own id near int.MaxValue; none of these ids matches a page or
            // another test's rows.
            var broken = Row(scope, 1, int.MaxValue - 3, "{not json").VRS_ID;
            // This body parses and has a containers list, but page int.MaxValue does not exist, so
            // the rollback stops at the page lookup.
            var orphan = Row(scope, 1, int.MaxValue, "{\"containers\":[]}").VRS_ID;

            // int.MaxValue is used as a version id here, and no version has that id.
            Assert.Equal(Messages.ContentNotFound, (await manager.RollbackToPreprodAsync(int.MaxValue, 2)).Message);
            Assert.Equal(Messages.ContentNotFound, (await manager.RollbackToProdAsync(int.MaxValue, 2)).Message);
            Assert.Equal("Bu içerik tipi için preprod rollback henüz desteklenmiyor.", (await manager.RollbackToPreprodAsync(typeTwo, 2)).Message);
            Assert.Equal("Bu içerik tipi için prod rollback henüz desteklenmiyor.", (await manager.RollbackToProdAsync(typeTwo, 2)).Message);
            // Only the prefix is compared, because the rest of the message comes from the parse
            // error.
            Assert.StartsWith("Versiyon verisi okunamadı: ", (await manager.RollbackToPreprodAsync(broken, 2)).Message);
            Assert.StartsWith("Versiyon verisi okunamadı: ", (await manager.RollbackToProdAsync(broken, 2)).Message);
            Assert.Equal($"Sayfa bulunamadı id: {int.MaxValue}", (await manager.RollbackToPreprodAsync(orphan, 2)).Message);
        }

        [Fact]
        public async Task J53_RollbackToProd_posts_the_snapshot_to_the_next_cms_and_reports_failed_calls_together()
        {
            using var scope = _app.Scope();
            var layout = NewLayout(scope);
            var pageId = layout.Page.PAG_ID;
            var version = (await _app.Get<IVersionService>(scope).CreateVersionAsync(1, pageId, 0, 2)).Data;
            // Added after the snapshot, so prod receives this container and the pcom in it with
            // status 0.
            var added = LayoutData.Container(pageId, "added");
            var addedPcom = LayoutData.Place(scope, pageId, added.CON_ID, LayoutData.Com(scope, LayoutData.U("new"), layout.TypeId));
            var manager = _app.Get<IRollbackManager>(scope);

            var result = await manager.RollbackToProdAsync(version.VRS_ID, 2);
            Assert.True(result.Success, result.Message);
            // Keeps only the bodies posted for this page. The page field name differs by kind:
            // "id", "PageId" and "pageId".
            List<JObject> Sent(string kind, string pageField) =>
                _app.Store.Received(kind).Select(JObject.Parse).Where(x => (int?)x[pageField] == pageId).ToList();
            Assert.Equal(layout.Page.PAG_Title, (string)Sent("syncpage", "id").Single()["title"]);
            // Containers are posted in the order main, side, added. Side is sent flat here, not
            // inside main.
            Assert.Equal(new[] { (layout.Main.CON_ID, 1), (layout.Side.CON_ID, 1), (added.CON_ID, 0) }, Sent("synccontainer", "PageId").Select(x => ((int)x["Id"], (int)x["Status"])));
            var pcoms = Sent("syncpcom", "pageId");
            // Top-level pcoms are sent as block, side title, then the added one. The nested title
            // is sent only inside the block's subPcomModels.
            Assert.Equal(new[] { (layout.Block.PCOM_ID, 1), (layout.SideTitle.PCOM_ID, 1), (addedPcom.PCOM_ID, 0) }, pcoms.Select(x => ((int)x["id"], (int)x["status"])));
            Assert.Equal(layout.Title.PCOM_ID, (int)pcoms[0]["subPcomModels"].Single()["id"]);

            // A next-CMS address that reaches the sign-in but not the publish endpoints: every
            // call answers {status:false}, and all failures come back in one message.
            var settings = _app.Get<ISettingService>(scope);
            // While this setting exists, every publish call returns status false with the sign-in
            // error text.
            var wrongUrl = (await settings.Add(new Setting { SET_Name = "nextCmsUrl", SET_Value = _app.StandInUrl + "/auth/sync-login?next=", SET_Status = 1 })).Data;
            // The finally block deletes the setting even when an assertion fails, so later tests
            // and calls go back to the default address.
            try
            {
                var partial = await manager.RollbackToProdAsync(version.VRS_ID, 2);
                Assert.Equal("PROD_SYNC_PARTIAL", partial.ErrorCode);
                // Failures are joined in one message: first the page sync, then each container,
                // then each pcom. The container and pcom added after the snapshot have their own
                // wording, and the message ends with the last pcom.
                Assert.StartsWith("Sayfa senkronizasyonu başarısız: Invalid username or password. Container#" + layout.Main.CON_ID, partial.Message);
                Assert.Contains($"Container#{added.CON_ID} prod'dan kaldırılamadı", partial.Message);
                Assert.EndsWith($"Pcom#{addedPcom.PCOM_ID} prod'dan kaldırılamadı: Invalid username or password.", partial.Message);
            }
            finally
            {
                await settings.Delete(wrongUrl);
            }
        }
    }
}
