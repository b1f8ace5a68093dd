/*
 * Integration tests that drive the component, component-type and container managers against a live
 * database and then read back the rows, placements, versions and audit entries those calls wrote.
 * Each test opens a scope from the shared AppFixture and resolves the managers from it. Seed rows
 * are made either through the program's own services (components, placements, types) or straight
 * through a fresh DashboardContext (pages, containers). Reads always go through a separate
 * short-lived context, so they see what was committed rather than what a scope still tracks.
 * Because the database outlives each test, every root slug is made unique with LayoutData.U, so
 * repeated runs do not collide.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Rows the jobs need and nothing in the program creates (types, pages, placements), and reads
    /// of what the jobs wrote. Shared by the component/container and version/rollback tests.
    /// </summary>
    internal static class LayoutData
    {
        /// <summary>
        /// Run-wide counter for U; it is bumped with Interlocked so parallel callers never get the
        /// same number.
        /// </summary>
        private static int _n;

        /// <summary>
        /// Builds "name-counter-xxxxxx", where the tail is the first six hex characters of a
        /// hyphen-free Guid; the counter keeps names apart within one run and the Guid keeps them
        /// apart across runs against the same database.
        /// </summary>
        public static string U(string name) => $"{name}-{Interlocked.Increment(ref _n)}-{Guid.NewGuid().ToString("N")[..6]}";

        /// <summary>
        /// The name is made unique but the slug is kept as given, so many tests can each own a type
        /// with slug "short_text"; the id is read off the entity after Add, so callers rely on the
        /// repository filling it in.
        /// </summary>
        public static int Type(IServiceScope scope, string slug)
        {
            var type = new ComponentType { CMT_Name = U(slug), CMT_Slug = slug };
            scope.ServiceProvider.GetRequiredService<IComponentTypeRepository>().Add(type);
            return type.CMT_ID;
        }

        /// <summary>
        /// Goes through IComponentService so the component gets whatever defaults and checks the
        /// service applies; status is 1 and order defaults to 1, and the stored row comes back from
        /// the result's Data.
        /// </summary>
        public static Component Com(IServiceScope scope, string slug, int? typeId = null, int? parentId = null, int order = 1, string properties = null)
        {
            var com = new Component { COM_Name = slug, COM_Slug = slug, COM_TypeID = typeId, COM_ParentID = parentId, COM_Order = order, COM_Status = 1, COM_CreateDate = DateTime.Now, COM_Properties = properties };
            return scope.ServiceProvider.GetRequiredService<IComponentService>().Add(com).Data;
        }

        /// <summary>
        /// Every page gets its own new page type, so a page is the only one of its type; the first
        /// SaveChanges is needed to get PGT_ID before the page can point at it.
        /// </summary>
        public static Page Page(string slug, int status = 1)
        {
            using var db = new DashboardContext();
            var type = new PageType { PGT_Name = U("type"), PGT_Slug = U("type"), PGT_Status = 1 };
            db.PGT_PAGE_TYPE.Add(type);
            db.SaveChanges();
            var page = new Page { PAG_Title = "Title " + slug, PAG_Slug = slug, PAG_TypeID = type.PGT_ID, PAG_Status = status, PAG_Lang = "tr", PAG_CreateDate = DateTime.Now, PAG_Order = 1 };
            db.PAG_PAGE.Add(page);
            db.SaveChanges();
            return page;
        }

        /// <summary>
        /// Written directly, so the slug is the name exactly as passed, unlike the manager's Add,
        /// which derives a slug from the name.
        /// </summary>
        public static Container Container(int pageId, string name, int? parentId = null, int order = 1)
        {
            using var db = new DashboardContext();
            var container = new Container { CON_PageID = pageId, CON_Name = name, CON_Slug = name, CON_ParentID = parentId, CON_Order = order, CON_Status = 1, CON_CreateDate = DateTime.Now };
            db.CON_CONTAINER.Add(container);
            db.SaveChanges();
            return container;
        }

        /// <summary>
        /// With no parent the placement is top level, with ParentID and MainPcomID null; otherwise
        /// MainPcomID inherits the parent's main id, or the parent's own id if the parent is top
        /// level. Example: root placement 10 gives a child parent 10 and main 10, and that child's
        /// own child gets parent 11 and main 10. Order is copied from the component.
        /// </summary>
        public static PageComponent Place(IServiceScope scope, int pageId, int? containerId, Component com, PageComponent parent = null, string value = null, int? valueInt = null)
        {
            var pcom = new PageComponent
            {
                PCOM_PageID = pageId, PCOM_ContainerID = containerId, PCOM_ComponentID = com.COM_ID, PCOM_Name = com.COM_Name,
                PCOM_Order = com.COM_Order, PCOM_Status = 1, PCOM_CreateDate = DateTime.Now,
                PCOM_ParentID = parent?.PCOM_ID, PCOM_MainPcomID = parent == null ? null : parent.PCOM_MainPcomID ?? parent.PCOM_ID,
                PCOM_Value = value, PCOM_ValueInt = valueInt
            };
            return scope.ServiceProvider.GetRequiredService<IPageComponentService>().Add(pcom).Data;
        }

        /// <summary>
        /// ToList runs before the context is disposed, so callers get plain objects; later
        /// filtering on them is in memory.
        /// </summary>
        public static List<T> Rows<T>(Func<DashboardContext, IQueryable<T>> query)
        {
            using var db = new DashboardContext();
            return query(db).ToList();
        }

        /// <summary>The audit rows written for one record of one table.</summary>
        public static List<Log> Audit(string table, string type, int? recordId) =>
            Rows(db => db.LOG_LOG.Where(l => l.LOG_Value.Contains(table))).Where(l =>
            {
                // The Contains filter only narrows on the database side; the exact match needs the
                // JSON parsed, and Parse throws on a LOG_Value that is not JSON.
                var value = JObject.Parse(l.LOG_Value);
                // The int? cast makes a missing or null recordID compare equal to a null recordId.
                return (string)value["tableName"] == table && (string)value["recordType"] == type && (int?)value["recordID"] == recordId;
            }).ToList();
    }

    /// <summary>
    /// xUnit runs classes of the same collection one after another and hands them the collection's
    /// shared AppFixture.
    /// </summary>
    [Collection("app")]
    public class ComponentContainerJobTests
    {
        /// <summary>
        /// The shared fixture supplies scopes, service lookups and a request object for the manager
        /// calls.
        /// </summary>
        private readonly AppFixture _app;
        public ComponentContainerJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// Same arguments as Dto, wrapped in the view model the Create and CreateWithChildren calls
        /// take.
        /// </summary>
        private static ComponentViewModel Vm(string slug, int? parentId = null, int? typeId = null, int? order = 1, params ComponentDto[] children) =>
            new() { ComponentDto = Dto(slug, parentId, typeId, order, children) };

        /// <summary>
        /// The description "d-" + slug lets the tests find the properties in the saved JSON;
        /// children default to an empty list because of params.
        /// </summary>
        private static ComponentDto Dto(string slug, int? parentId = null, int? typeId = null, int? order = 1, params ComponentDto[] children) =>
            new() { Name = slug, Slug = slug, ParentId = parentId, TypeId = typeId, Order = order, Status = 1, SubComponents = children.ToList(), Properties = new PropertiesDto { description = "d-" + slug } };

        /// <summary>
        /// Single also checks uniqueness: it throws if no component or more than one has that slug
        /// under that parent. A null parentId finds root components.
        /// </summary>
        private static Component Com(string slug, int? parentId) =>
            LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_Slug == slug && c.COM_ParentID == parentId)).Single();

        [Fact]
        public void J21_Create_places_a_new_child_on_every_page_of_its_parent_and_refuses_a_used_slug()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var request = AppFixture.Request();
            var rootSlug = LayoutData.U("hero");

            // Parent id 0 is passed, yet the lookup below finds the root with a null parent, so
            // Create stores 0 as no parent.
            var created = manager.Create(Vm(rootSlug, parentId: 0), 2, request);
            Assert.True(created.success, created.message);
            var root = Com(rootSlug, null);
            Assert.Contains("d-" + rootSlug, root.COM_Properties);

            // The root is placed on two pages; a child created afterwards follows it onto both.
            var pages = new[] { LayoutData.Page(LayoutData.U("p")), LayoutData.Page(LayoutData.U("p")) };
            // Each page gets its own container "c", and the root is placed in it. The pages were
            // made one after another, so ordering the child placements by page id lines them up
            // with rootPcoms for the Zip below.
            var rootPcoms = pages.Select(p => LayoutData.Place(scope, p.PAG_ID, LayoutData.Container(p.PAG_ID, "c").CON_ID, root)).ToList();
            // Order 3 is what each new child placement is expected to carry.
            Assert.True(manager.Create(Vm("title", root.COM_ID, order: 3), 2, request).success);
            var child = Com("title", root.COM_ID);
            var childPcoms = LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ComponentID == child.COM_ID)).OrderBy(x => x.PCOM_PageID).ToList();
            Assert.Equal(pages.Select(p => p.PAG_ID), childPcoms.Select(x => x.PCOM_PageID));
            // Each child placement nests under the root placement on its page; since that
            // placement is top level, it is both the parent and the main placement, and the child
            // shares its container.
            Assert.All(childPcoms.Zip(rootPcoms), x =>
            {
                Assert.Equal(x.Second.PCOM_ID, x.First.PCOM_ParentID);
                Assert.Equal(x.Second.PCOM_ID, x.First.PCOM_MainPcomID);
                Assert.Equal(x.Second.PCOM_ContainerID, x.First.PCOM_ContainerID);
                Assert.Equal(3, x.First.PCOM_Order);
            });
            // Exactly one ADD audit row for the child shows the create was logged once.
            Assert.Single(LayoutData.Audit("COM_COMPONENT", "ADD", child.COM_ID));

            // The same slug under the same parent, and a second root with the root's slug, are refused.
            var clash = manager.Create(Vm("title", root.COM_ID), 2, request);
            // No parent id is passed here, unlike the first call's 0, yet it clashes with the
            // existing root all the same.
            var rootClash = manager.Create(Vm(rootSlug), 2, request);
            Assert.Equal("Slug baska bir sayfada kullaniliyor", clash.message);
            Assert.Equal("Slug baska bir sayfada kullaniliyor", rootClash.message);
            Assert.False(clash.success || rootClash.success);
            // Counting rows confirms the refused calls wrote nothing.
            Assert.Single(LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_Slug == "title" && c.COM_ParentID == root.COM_ID)));
            Assert.Single(LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_Slug == rootSlug)));
        }

        [Fact]
        public void J21_CreateWithChildren_and_CreateBatch_build_trees_and_a_batch_stops_at_its_first_failure()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var request = AppFixture.Request();
            var slug = LayoutData.U("card");

            // Root card with children img (order 1, with its own child alt) and text (order 2);
            // the call's data is the new root's id.
            var tree = manager.CreateWithChildren(Vm(slug, children: new[] { Dto("img", children: Dto("alt")), Dto("text", order: 2) }), 2, request);
            Assert.True(tree.success, tree.message);
            var root = Com(slug, null);
            Assert.Equal(root.COM_ID, tree.data);
            var img = Com("img", root.COM_ID);
            Assert.Equal(2, Com("text", root.COM_ID).COM_Order);
            Assert.Equal("alt", Com("alt", img.COM_ID).COM_Slug);
            Assert.False(root.COM_ShowInList);

            // Batch: the first entry is made, the second reuses a root slug and ends the batch, the third is never tried.
            var first = LayoutData.U("batch");
            var third = LayoutData.U("batch");
            // The second entry reuses the slug of the card made above.
            var batch = manager.CreateBatch(new List<ComponentDto> { Dto(first, children: Dto("x")), Dto(slug), Dto(third) }, 2, request);
            Assert.False(batch.success);
            Assert.Equal($"'{slug}' oluşturulurken hata: Slug '{slug}' başka bir bileşende kullanılıyor", batch.message);
            // Two entries are in the data after the batch stops at its second item.
            Assert.Equal(2, batch.data.Count);
            // The inner Single finds the batch root by its unique slug, so this counts the child
            // "x" under that root only.
            Assert.Single(LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_Slug == "x" && c.COM_ParentID == db.COM_COMPONENT.Single(p => p.COM_Slug == first).COM_ID)));
            Assert.Empty(LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_Slug == third)));

            // A child whose slug repeats a sibling's is refused under its new parent.
            var dup = manager.CreateWithChildren(Vm(LayoutData.U("dup"), children: new[] { Dto("same"), Dto("same") }), 2, request);
            Assert.Equal("Slug 'same' bu parent altında zaten kullanılıyor", dup.message);
        }

        [Fact]
        public void J22_Edit_rewrites_the_order_of_nested_placements_and_refuses_a_sibling_slug()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var request = AppFixture.Request();
            // Root "list" with children a (order 1) and b (order 2); a is then placed twice, once
            // top level and once nested under the root's placement.
            var root = LayoutData.Com(scope, LayoutData.U("list"));
            var a = LayoutData.Com(scope, "a", parentId: root.COM_ID, order: 1);
            LayoutData.Com(scope, "b", parentId: root.COM_ID, order: 2);
            var page = LayoutData.Page(LayoutData.U("p"));
            var top = LayoutData.Place(scope, page.PAG_ID, null, a);
            var nested = LayoutData.Place(scope, page.PAG_ID, null, a, parent: LayoutData.Place(scope, page.PAG_ID, null, root));

            // Renames a to a2 and moves it to order 7 under the same parent; Id selects the row to
            // change.
            var edit = Dto("a2", root.COM_ID, order: 7);
            edit.Id = a.COM_ID;
            var result = manager.Edit(new ComponentViewModel { ComponentDto = edit }, 2, request);
            Assert.True(result.success, result.message);
            var row = LayoutData.Rows(db => db.COM_COMPONENT.Where(c => c.COM_ID == a.COM_ID)).Single();
            Assert.Equal(("a2", 7), (row.COM_Slug, row.COM_Order.Value));
            Assert.Contains("d-a2", row.COM_Properties);
            var pcoms = LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ComponentID == a.COM_ID)).ToDictionary(x => x.PCOM_ID, x => x.PCOM_Order);
            // Only the nested placement takes the new order 7; the top-level placement keeps its
            // order of 1.
            Assert.Equal(7, pcoms[nested.PCOM_ID]);
            Assert.Equal(1, pcoms[top.PCOM_ID]);
            var log = Assert.Single(LayoutData.Audit("COM_COMPONENT", "EDIT", a.COM_ID));
            // The old value is JSON with a space after the colon, and it still holds the slug from
            // before the edit.
            Assert.Contains("\"Slug\": \"a\"", log.LOG_OldValue);
            Assert.Contains("d-a2", log.LOG_NewValue);

            // Renaming to "b", a sibling's slug under the same parent, is refused with the same
            // message Create uses.
            edit.Slug = "b";
            Assert.Equal("Slug baska bir sayfada kullaniliyor", manager.Edit(new ComponentViewModel { ComponentDto = edit }, 2, request).message);
            var unknown = Dto(LayoutData.U("none"));
            // int.MaxValue serves as an id no row has.
            unknown.Id = int.MaxValue;
            Assert.False(manager.Edit(new ComponentViewModel { ComponentDto = unknown }, 2, request).success);
        }

        [Fact]
        public void J23_Copy_duplicates_a_tree_beside_its_source()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var parent = LayoutData.Com(scope, LayoutData.U("menu"));
            // The source item sits under a parent and has its own subtree: link, which has label.
            var source = LayoutData.Com(scope, "item", parentId: parent.COM_ID, properties: "{\"description\":\"x\"}");
            LayoutData.Com(scope, "label", parentId: LayoutData.Com(scope, "link", parentId: source.COM_ID).COM_ID);

            var result = manager.Copy(source.COM_ID, 2, AppFixture.Request());
            Assert.True(result.success);
            // The copy is a sibling of the source named "item-copy", with the same properties, and
            // its subtree is copied level by level.
            var copy = Com("item-copy", parent.COM_ID);
            Assert.Equal(("item-copy", "{\"description\":\"x\"}"), (copy.COM_Name, copy.COM_Properties));
            Assert.Equal("label", Com("label", Com("link", copy.COM_ID).COM_ID).COM_Name);
            // The COPY audit row is keyed by the source's id, not the copy's.
            Assert.Single(LayoutData.Audit("COM_COMPONENT", "COPY", source.COM_ID));

            Assert.Equal("Component bulunamadı", manager.Copy(int.MaxValue, 2, AppFixture.Request()).message);
        }

        [Fact]
        public async Task J24_DeleteAsync_removes_a_tree_and_its_placements_on_every_page()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var root = LayoutData.Com(scope, LayoutData.U("gallery"), properties: "{\"description\":\"album\"}");
            var child = LayoutData.Com(scope, "photo", parentId: root.COM_ID);
            var grandchild = LayoutData.Com(scope, "caption", parentId: child.COM_ID);
            var keep = LayoutData.Com(scope, LayoutData.U("keep"));
            // On each of two pages: root, then child nested under root, then grandchild nested
            // under child, plus an unrelated keep placement.
            foreach (var page in new[] { LayoutData.Page(LayoutData.U("p")), LayoutData.Page(LayoutData.U("p")) })
            {
                var top = LayoutData.Place(scope, page.PAG_ID, null, root);
                LayoutData.Place(scope, page.PAG_ID, null, grandchild, LayoutData.Place(scope, page.PAG_ID, null, child, top));
                LayoutData.Place(scope, page.PAG_ID, null, keep);
            }
            var ids = new[] { root.COM_ID, child.COM_ID, grandchild.COM_ID };

            var result = await manager.DeleteAsync(root.COM_ID, 2, AppFixture.Request());
            Assert.True(result.success);
            // All three components and their six placements must be gone, while keep's two
            // placements stay.
            Assert.Empty(LayoutData.Rows(db => db.COM_COMPONENT.Where(c => ids.Contains(c.COM_ID))));
            Assert.Empty(LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => ids.Contains(x.PCOM_ComponentID))));
            Assert.Equal(2, LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ComponentID == keep.COM_ID)).Count);
            // The DELETE audit row's new value carries the root's properties, which is where
            // "album" comes from.
            Assert.Contains("album", Assert.Single(LayoutData.Audit("COM_COMPONENT", "DELETE", root.COM_ID)).LOG_NewValue);

            var unknown = await manager.DeleteAsync(int.MaxValue, 2, AppFixture.Request());
            Assert.Equal((false, "Component bulunamadı"), (unknown.success, unknown.message));
        }

        [Fact]
        public void J25_Browse_lists_reads_exports_and_finds_usage_through_AutoMapper()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IComponentManager>(scope);
            var typeId = LayoutData.Type(scope, "short_text");
            // Root with properties that include maxlength "40"; b-col is created before a-col but
            // gets the higher order.
            var root = LayoutData.Com(scope, LayoutData.U("footer"), typeId, properties: "{\"description\":\"foot\",\"maxlength\":\"40\"}");
            LayoutData.Com(scope, "b-col", typeId, root.COM_ID, order: 2);
            var col = LayoutData.Com(scope, "a-col", typeId, root.COM_ID, order: 1);
            LayoutData.Com(scope, "cell", typeId, col.COM_ID);
            var parent = LayoutData.Page(LayoutData.U("parent"));
            // The sub page is written directly so it can have the parent page as its parent and
            // language "en"; other has status 2.
            using (var db = new DashboardContext())
            {
                var sub = new Page { PAG_Title = "Sub", PAG_Slug = "sub", PAG_ParentID = parent.PAG_ID, PAG_TypeID = parent.PAG_TypeID, PAG_Status = 1, PAG_Lang = "en", PAG_CreateDate = DateTime.Now };
                db.PAG_PAGE.Add(sub);
                db.SaveChanges();
                var other = LayoutData.Page(LayoutData.U("other"), status: 2);
                LayoutData.Place(scope, sub.PAG_ID, null, root);
                LayoutData.Place(scope, sub.PAG_ID, null, root);
                LayoutData.Place(scope, other.PAG_ID, null, root);
            }

            var all = manager.GetAll(root.COM_ID, true);
            // Listing by parent returns only the direct children, sorted by order (a-col before
            // b-col despite being made later), and not the grandchild cell.
            Assert.Equal(new[] { "a-col", "b-col" }, all.data.Select(x => x.Slug));
            Assert.All(all.data, x => Assert.Equal(typeId, x.TypeId));
            var typeName = LayoutData.Rows(db => db.CMT_COMPONENT_TYPE.Where(t => t.CMT_ID == typeId)).Single().CMT_Name;
            // Parent id 0 lists roots; the three placements of root on two pages give a UseCount
            // of 2.
            Assert.Contains(manager.GetAll(0, false).data, x => x.Id == root.COM_ID && x.Properties.maxlength == "40" && x.TypeName == typeName && x.UseCount == 2);
            Assert.False(manager.GetAll(int.MaxValue, false).success);

            var byId = manager.GetById(root.COM_ID);
            Assert.Equal(("foot", "40", root.COM_Slug), (byId.data.Properties.description, byId.data.Properties.maxlength, byId.data.Slug));
            Assert.Equal("Component bulunamadı", manager.GetById(int.MaxValue).message);

            // The export zeroes every Id and clears every ParentId so the tree can be created
            // again elsewhere, while keeping order and nesting.
            var export = manager.ExportWithChildren(root.COM_ID).data;
            Assert.Equal((0, (int?)null, "foot"), (export.Id, export.ParentId, export.Properties.description));
            Assert.Equal(new[] { "a-col", "b-col" }, export.SubComponents.Select(x => x.Slug));
            Assert.Equal("cell", Assert.Single(export.SubComponents[0].SubComponents).Slug);
            Assert.All(export.SubComponents, x => Assert.Equal((0, (int?)null), (x.Id, x.ParentId)));
            Assert.Equal("Component bulunamadı", manager.ExportWithChildren(int.MaxValue).message);

            // Usage has one entry per page (sub and other), not per placement; the sub page's url
            // joins the parent page's slug and its own.
            var usage = manager.GetUsagePages(root.COM_ID).data;
            Assert.Equal(2, usage.Count);
            var onSub = usage.Single(x => x.slug == "sub");
            Assert.Equal(("/" + parent.PAG_Slug + "/sub", "en", 1), (onSub.url, onSub.lang, onSub.status));
            // a-col was never placed, so its usage list is empty.
            Assert.Empty(manager.GetUsagePages(col.COM_ID).data);

            var types = _app.Get<IComponentTypeManager>(scope).GetAll();
            Assert.True(types.success);
            Assert.Contains(types.data, t => t.Id == typeId && t.Slug == "short_text");
        }

        [Fact]
        public async Task J26_to_J29_Containers_are_added_renamed_with_a_snapshot_reordered_and_deleted_with_contents()
        {
            using var scope = _app.Scope();
            var manager = _app.Get<IContainerManager>(scope);
            var request = AppFixture.Request();
            var page = LayoutData.Page(LayoutData.U("layout"));

            // J26: a root and a sub container; ParentID 0 means root.
            var main = manager.Add(new CreateContainerDto { PageId = page.PAG_ID, Name = "Ana Bölüm Üst", Order = 2, Status = 1, ParentID = 0, CSS = "wide" }, 2, request);
            Assert.True(main.success);
            var sub = manager.Add(new CreateContainerDto { PageId = page.PAG_ID, Name = "Yan Şerit", Order = 1, Status = 1, ParentID = main.data.Id }, 2, request).data;
            // Sorting by id puts main first because it was added first.
            var rows = LayoutData.Rows(db => db.CON_CONTAINER.Where(c => c.CON_PageID == page.PAG_ID)).OrderBy(c => c.CON_ID).ToList();
            Assert.Equal(new[] { ("ana-bolum-ust", (int?)null, "wide"), ("yan-serit", main.data.Id, null) }, rows.Select(c => (c.CON_Slug, c.CON_ParentID, c.CON_CSS)));
            Assert.Equal(main.data.Id, rows[0].CON_ID);

            // J27: the rename is saved and the page is snapshotted as a version.
            var edit = await manager.Edit(new UpdateContainerDto { Id = sub.Id, Name = "Sağ Kolon", CSS = "narrow" }, 2, request);
            Assert.True(edit.success);
            var renamed = LayoutData.Rows(db => db.CON_CONTAINER.Where(c => c.CON_ID == sub.Id)).Single();
            Assert.Equal(("Sağ Kolon", "sag-kolon", "narrow"), (renamed.CON_Name, renamed.CON_Slug, renamed.CON_CSS));
            var version = Assert.Single(LayoutData.Rows(db => db.VRS_VERSION.Where(v => v.VRS_EntityType == 1 && v.VRS_EntityID == page.PAG_ID)));
            Assert.Contains("sag-kolon", version.VRS_Object);
            var renameLog = Assert.Single(LayoutData.Audit("CON_CONTAINER", "EDIT-NAME", sub.Id));
            Assert.Equal(("Yan Şerit", "Sağ Kolon"), ((string)JObject.Parse(renameLog.LOG_OldValue)["Name"], (string)JObject.Parse(renameLog.LOG_NewValue)["Name"]));

            // J27: the default container keeps its name; an unknown id is a plain failure.
            var def = manager.Add(new CreateContainerDto { PageId = page.PAG_ID, Name = "Default Container", Status = 1 }, 2, request).data;
            Assert.Equal("default-container", def.Slug);
            // Renaming the default container is refused, but an edit that keeps its name and only
            // changes CSS succeeds.
            Assert.Equal("Default Container ismi değiştirilemez", (await manager.Edit(new UpdateContainerDto { Id = def.Id, Name = "Other" }, 2, request)).message);
            Assert.True((await manager.Edit(new UpdateContainerDto { Id = def.Id, Name = "Default Container", CSS = "x" }, 2, request)).success);
            Assert.False((await manager.Edit(new UpdateContainerDto { Id = int.MaxValue, Name = "x" }, 2, request)).success);

            // J28
            Assert.True(manager.UpdateOrder(sub.Id, 9, 2, request).success);
            Assert.Equal(9, LayoutData.Rows(db => db.CON_CONTAINER.Where(c => c.CON_ID == sub.Id)).Single().CON_Order);
            Assert.Equal(1, (int)JObject.Parse(Assert.Single(LayoutData.Audit("CON_CONTAINER", "EDIT-ORDER", sub.Id)).LOG_OldValue)["Order"]);
            Assert.False(manager.UpdateOrder(int.MaxValue, 9, 2, request).success);

            // J29: the main container goes with its sub container and the placements in both.
            var com = LayoutData.Com(scope, LayoutData.U("box"));
            var inMain = LayoutData.Place(scope, page.PAG_ID, main.data.Id, com);
            LayoutData.Place(scope, page.PAG_ID, main.data.Id, LayoutData.Com(scope, "inner", parentId: com.COM_ID), inMain);
            LayoutData.Place(scope, page.PAG_ID, sub.Id, com);
            var inDefault = LayoutData.Place(scope, page.PAG_ID, def.Id, com);
            var deleted = manager.Delete(main.data.Id, 2, request);
            Assert.True(deleted.success);
            // Deleting main also removed its sub container and the placements in both; only the
            // default container and its placement are left.
            Assert.Equal(new[] { def.Id }, LayoutData.Rows(db => db.CON_CONTAINER.Where(c => c.CON_PageID == page.PAG_ID).Select(c => c.CON_ID)));
            Assert.Equal(new[] { inDefault.PCOM_ID }, LayoutData.Rows(db => db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_PageID == page.PAG_ID).Select(x => x.PCOM_ID)));
            Assert.Single(LayoutData.Audit("CON_CONTAINER", "DELETE", main.data.Id));
            // A second delete of the same id finds nothing.
            Assert.Equal("Container bulunamadı", manager.Delete(main.data.Id, 2, request).message);
        }

        [Fact]
        public void J30_GetPageContainerList_builds_the_editor_tree_for_each_component_type()
        {
            using var scope = _app.Scope();
            var page = LayoutData.Page(LayoutData.U("editor"));
            var linked = LayoutData.Page(LayoutData.U("linked"));
            // top is the only root container; inner hangs under it.
            var top = LayoutData.Container(page.PAG_ID, "top", order: 1);
            var inner = LayoutData.Container(page.PAG_ID, "inner", top.CON_ID);
            // One component type per slug, keyed by slug, for building children of each kind.
            var t = new[] { "short_text", "number", "dropdown", "image", "page", "ref_comp", "checklist" }.ToDictionary(s => s, s => LayoutData.Type(scope, s));

            // A block with one child of each type, placed in the inner container.
            var block = LayoutData.Com(scope, LayoutData.U("block"), t["short_text"]);
            var text = LayoutData.Com(scope, "text", t["short_text"], block.COM_ID, 1);
            var number = LayoutData.Com(scope, "number", t["number"], block.COM_ID, 2);
            var dropdown = LayoutData.Com(scope, "dropdown", t["dropdown"], block.COM_ID, 3);
            var image = LayoutData.Com(scope, "image", t["image"], block.COM_ID, 4);
            // The page-type child's properties name the linked page's type; since that type was
            // made for linked alone, its item list should hold just that page.
            var pageLink = LayoutData.Com(scope, "page", t["page"], block.COM_ID, 5, $"{{\"pagetype\":\"{linked.PAG_TypeID}\"}}");
            // The checklist items are "key|label" pairs separated by commas, expected back as Id
            // and Name.
            var check = LayoutData.Com(scope, "check", t["checklist"], block.COM_ID, 6, "{\"items\":\"a|Alpha,b|Beta\"}");
            // ref_comp points at a library root with the same slug; the editor shows the library's child.
            var libSlug = LayoutData.U("lib");
            var library = LayoutData.Com(scope, libSlug, t["short_text"]);
            LayoutData.Com(scope, "lib-item", t["short_text"], library.COM_ID, properties: "{\"maxlength\":\"40\"}");
            var reference = LayoutData.Com(scope, libSlug, t["ref_comp"], block.COM_ID, 7);

            var blockPcom = LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, block);
            LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, text, blockPcom, value: "Merhaba");
            // value "x" is set next to valueInt 42, yet the number child's value comes back as
            // "42".
            LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, number, blockPcom, value: "x", valueInt: 42);
            LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, dropdown, blockPcom, value: "opt2");
            var imagePcom = LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, image, blockPcom, value: "uploads/a.jpg");
            LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, pageLink, blockPcom, valueInt: linked.PAG_ID);
            LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, check, blockPcom, value: "a");
            var refPcom = LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, reference, blockPcom);
            // A second placement of text, made passive just below and expected only when passives
            // are asked for.
            var hidden = LayoutData.Place(scope, page.PAG_ID, inner.CON_ID, text, blockPcom, value: "passive");
            using (var db = new DashboardContext())
            {
                // One load updates both rows: the hidden placement gets status 0, the image
                // placement gets a ValueTag.
                db.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ID == hidden.PCOM_ID || x.PCOM_ID == imagePcom.PCOM_ID).ToList().ForEach(x =>
                {
                    if (x.PCOM_ID == hidden.PCOM_ID) x.PCOM_Status = 0; else x.PCOM_ValueTag = "alt text";
                });
                db.SaveChanges();
            }

            var manager = _app.Get<IContainerManager>(scope);
            var result = manager.GetPageContainerList(page.PAG_ID, false);
            Assert.True(result.success);
            // top is the single root; it holds no placements of its own, and inner holds the
            // block.
            var root = Assert.Single(result.data);
            Assert.Equal(top.CON_ID, root.Id);
            Assert.Empty(root.PageComponents);
            var sub = Assert.Single(root.SubContainers);
            var model = (PageComponentModel)Assert.Single(sub.PageComponents);
            Assert.Equal((block.COM_ID, "short_text"), (model.componentID, model.typeSlug));
            var kids = model.childComponents;
            // Seven children in order, with the passive one left out; the ref_comp child is listed
            // with short_text, the type of the library child it shows.
            Assert.Equal(new[] { "short_text", "number", "dropdown", "image", "page", "checklist", "short_text" }, kids.Select(k => k.typeSlug));
            Assert.Equal(("Merhaba", "42", 42), (kids[0].value, kids[1].value, kids[1].valueint.Value));
            Assert.Equal(("opt2", "uploads/a.jpg", "alt text"), (kids[2].value, kids[3].value, kids[3].valuetag));
            Assert.Equal(new[] { linked.PAG_ID.ToString() }, kids[4].item_list.Select(i => i.Id));
            Assert.Equal(new[] { "a:Alpha", "b:Beta" }, kids[5].item_list.Select(i => i.Id + ":" + i.Name));
            // The reference keeps its own placement id but reports the library root as
            // componentID, along with the library child's slug and maxlength.
            Assert.Equal((refPcom.PCOM_ID, library.COM_ID, ComponentTypeKind.ShortText, "lib-item", "40"), (kids[6].id, kids[6].componentID, kids[6].type, kids[6].slug, kids[6].properties.maxlength));

            // Passive rows come with showPassives; a page without containers gives an empty failure.
            Assert.Equal(8, ((PageComponentModel)manager.GetPageContainerList(page.PAG_ID, true).data[0].SubContainers[0].PageComponents[0]).childComponents.Count);
            // linked has no containers, so the call fails and returns an empty list.
            var empty = manager.GetPageContainerList(linked.PAG_ID, false);
            Assert.False(empty.success);
            Assert.Empty(empty.data);
        }
    }
}
