/*
 * Seeds a full site with Build and checks how IPublishService packages it. J44 packages each
 * content type, checks the JSON snapshot in PACK_Object, and checks the refusals that add no rows.
 * J45 moves packages through approval and reads the last approved ones, and J46 reads content
 * trees for publishing. Build and AdminId are internal static so the apply and push tests reuse
 * them through a static using. Rows are read back through new DashboardContext instances, apart
 * from the scoped service.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos;
using Newtonsoft.Json;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Jobs J44–J46: publish packages of each type, the approval queue and the content read for
    /// publishing, through the program's IPublishService.
    /// </summary>
    [Collection("app")]
    public class PublishJobTests
    {
        private readonly AppFixture _app;
        public PublishJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// A page with two root containers (the first holding two sub-containers and a placed
        /// component with a child), two child pages, a menu tree, a file in a folder chain and a
        /// setting.
        /// </summary>
        internal sealed record Site(PageType Type, Page Page, Page First, Page Second, Container Outer, Container Inner1, Container Inner2, Container Other,
            Component FileComponent, PageComponent Pcom, PageComponent Child, Menu Menu, Menu SubMenu, FileType Folder, File File, Setting Setting);

        /// <summary>
        /// Saves each entity at once so its generated id is set before the next entity refers to
        /// it.
        /// </summary>
        internal static T Add<T>(DashboardContext db, T entity) where T : class
        {
            db.Add(entity);
            db.SaveChanges();
            return entity;
        }

        /// <summary>
        /// Everything is tagged with t, and all dates share one timestamp. No upload files are
        /// written here, so tests that need them seed the store or the local folder themselves.
        /// </summary>
        internal static Site Build(string t)
        {
            using var db = new DashboardContext();
            var now = DateTime.Now;
            var type = Add(db, new PageType { PGT_Name = "pub " + t, PGT_Slug = "pub-" + t, PGT_Status = 1 });
            // The local function captures db, type and now; First and Second get orders 1 and 2
            // under the root page.
            Page NewPage(string slug, int? parent, int? order) => Add(db, new Page { PAG_Title = slug, PAG_Slug = slug, PAG_TypeID = type.PGT_ID, PAG_ParentID = parent, PAG_Order = order, PAG_Status = 1, PAG_Lang = "tr", PAG_CreateDate = now });
            var page = NewPage("pub-" + t, null, null);
            var first = NewPage("pub-a-" + t, page.PAG_ID, 1);
            var second = NewPage("pub-b-" + t, page.PAG_ID, 2);
            Container NewContainer(string name, int? parent) => Add(db, new Container { CON_PageID = page.PAG_ID, CON_ParentID = parent, CON_Name = name, CON_Slug = name + "-" + t, CON_Status = 1, CON_CreateDate = now });
            var outer = NewContainer("outer", null);
            var inner1 = NewContainer("inner1", outer.CON_ID);
            var inner2 = NewContainer("inner2", outer.CON_ID);
            var other = NewContainer("other", null);
            var text = Add(db, new Component { COM_Name = "text " + t, COM_Slug = "text-" + t, COM_TypeID = 1, COM_Status = 1, COM_CreateDate = now });
            var image = Add(db, new Component { COM_Name = "image " + t, COM_Slug = "image-" + t, COM_TypeID = 8, COM_Status = 1, COM_CreateDate = now });
            // The top-level pcom sits in the outer container and uses the text component (type 1).
            var pcom = Add(db, new PageComponent { PCOM_PageID = page.PAG_ID, PCOM_ContainerID = outer.CON_ID, PCOM_ComponentID = text.COM_ID, PCOM_Name = "Pcom " + t, PCOM_Value = "text", PCOM_Order = 1, PCOM_Status = 1, PCOM_CreateDate = now });
            // The child hangs under that pcom with the image component (type 8), and its value is
            // an upload link.
            var child = Add(db, new PageComponent { PCOM_PageID = page.PAG_ID, PCOM_ContainerID = outer.CON_ID, PCOM_ParentID = pcom.PCOM_ID, PCOM_ComponentID = image.COM_ID, PCOM_Name = "Image " + t, PCOM_Value = $"uploads/pub-{t}/pcom.png", PCOM_Order = 1, PCOM_Status = 1, PCOM_CreateDate = now });
            var menu = Add(db, new Menu { MNU_Title = "Menu " + t, MNU_Slug = "menu-" + t, MNU_Status = 1 });
            var subMenu = Add(db, new Menu { MNU_Title = "Sub " + t, MNU_Slug = "sub-" + t, MNU_ParentID = menu.MNU_ID, MNU_Image = $"uploads/pub-{t}/menu.png", MNU_Status = 1 });
            var root = Add(db, new FileType { FLT_Name = "root " + t });
            var folder = Add(db, new FileType { FLT_Name = "folder " + t, FLT_ParentID = root.FLT_ID });
            var file = Add(db, new File { FL_Name = "doc " + t, FL_Slug = "doc-" + t, FL_Link = $"uploads/pub-{t}/doc.pdf", FL_TypeID = folder.FLT_ID, FL_Status = 1, FL_Date = now });
            var setting = Add(db, new Setting { SET_Name = "pub-" + t, SET_Value = "v", SET_Status = 1 });
            // FileComponent in the record is the image component.
            return new Site(type, page, first, second, outer, inner1, inner2, other, image, pcom, child, menu, subMenu, folder, file, setting);
        }

        /// <summary>
        /// Single throws unless exactly one user has the seeded admin email.
        /// </summary>
        internal static int AdminId()
        {
            using var db = new DashboardContext();
            return db.USR_USER.Single(u => u.USR_Email == API.Seed.AdminEmail).USR_ID;
        }

        private static List<Package> Packages(Func<Package, bool> filter)
        {
            using var db = new DashboardContext();
            // AsEnumerable loads every package before filtering, so the filter can be any
            // delegate; rows come back in id order.
            return db.PACK_PACKAGE.AsEnumerable().Where(filter).OrderBy(p => p.PACK_ID).ToList();
        }

        [Fact]
        public async Task J44_packages_of_each_type_snapshot_their_content()
        {
            using var scope = _app.Scope();
            var publish = _app.Get<IPublishService>(scope);
            var t = Guid.NewGuid().ToString("N")[..8];
            var s = Build(t);
            int user = AdminId();

            var onlyPage = await publish.AddPackageAsync(new AddInput { type = 1, id = s.Page.PAG_ID, onlyPage = true }, user);
            Assert.StartsWith("Sayfa bilgileri onaya gönderildi, paket no: ", (string)onlyPage.Data);
            // A full page package writes several rows that share the note "all", and the reply
            // lists their ids sorted as strings, so "10" would come before "9".
            var full = await publish.AddPackageAsync(new AddInput { type = 1, id = s.Page.PAG_ID, note = "all" }, user);
            var rows = Packages(p => p.PACK_PageID == s.Page.PAG_ID && p.PACK_Note == "all");
            Assert.Equal("Onaya gönderildi, paket numaraları: " + string.Join(",", rows.Select(p => p.PACK_ID.ToString()).OrderBy(x => x)), full.Data);
            // One page package, one per container (outer, its two inner ones, other), one per top-level placed component.
            Assert.Equal(new[] { (1, (int?)null), (5, s.Pcom.PCOM_ID), (6, s.Outer.CON_ID), (6, s.Inner1.CON_ID), (6, s.Inner2.CON_ID), (6, s.Other.CON_ID) },
                rows.Select(p => (p.PACK_Type, p.PACK_Type == 5 ? p.PACK_PcomID : p.PACK_Type == 6 ? p.PACK_ContainerID : null)).OrderBy(x => x));
            // Every new package starts at status 0 with the sending user's id.
            Assert.All(rows, p => Assert.Equal((0, user), (p.PACK_Status, p.PACK_UserID)));
            var pageModel = JsonConvert.DeserializeObject<PPage.PageModel>(rows.Single(p => p.PACK_Type == 1).PACK_Object);
            Assert.Equal(("pub-" + t, s.Type.PGT_ID), (pageModel.slug, pageModel.typeModel.id));
            var pcomModel = JsonConvert.DeserializeObject<PPcom.PcomModel>(rows.Single(p => p.PACK_Type == 5).PACK_Object);
            // The child appears nested in the parent's snapshot with component type 8.
            Assert.Equal((s.Child.PCOM_ID, 8), (pcomModel.subPcomModels.Single().id, pcomModel.subPcomModels.Single().componentModel.typeId));

            // Tags each package with t. Because Packages returns rows in id order, Last is the
            // newest row, and the reply must end with its id.
            async Task<Package> Single(int type, int id, Func<Package, bool> filter)
            {
                var result = await publish.AddPackageAsync(new AddInput { type = type, id = id, note = t }, user);
                Assert.True(result.Success, result.Message);
                var row = Packages(p => p.PACK_Note == t && p.PACK_Type == type && filter(p)).Last();
                Assert.EndsWith("paket no: " + row.PACK_ID, (string)result.Data);
                return row;
            }
            var menu = JsonConvert.DeserializeObject<PMenu.MenuModel>((await Single(2, s.Menu.MNU_ID, p => p.PACK_MenuID == s.Menu.MNU_ID)).PACK_Object);
            Assert.Equal(s.SubMenu.MNU_Image, menu.submenus.Single().image);
            var file = JsonConvert.DeserializeObject<PFile.FileModel>((await Single(3, s.File.FL_ID, p => p.PACK_FileID == s.File.FL_ID)).PACK_Object);
            Assert.Equal(s.File.FL_Link, file.link);
            Assert.Equal(new[] { s.Folder.FLT_ParentID.Value, s.Folder.FLT_ID }, file.typeChain.Select(c => c.id));
            Assert.Equal("v", JsonConvert.DeserializeObject<PSetting.SettingModel>((await Single(4, s.Setting.SET_ID, p => p.PACK_SettingID == s.Setting.SET_ID)).PACK_Object).value);
            // Packaging the child pcom works here because the page already has packages, and the
            // row records that page.
            Assert.Equal(s.Page.PAG_ID, (await Single(5, s.Child.PCOM_ID, p => p.PACK_PcomID == s.Child.PCOM_ID)).PACK_PageID);
            var parent = JsonConvert.DeserializeObject<PPcom.PcomModel>((await Single(5, s.Pcom.PCOM_ID, p => p.PACK_PcomID == s.Pcom.PCOM_ID)).PACK_Object);
            Assert.Equal(s.Child.PCOM_ID, parent.subPcomModels.Single().id);
            // Type 7 takes the parent page id, and the snapshot lists the children in PAG_Order.
            var order = JsonConvert.DeserializeObject<PPageOrder.PageOrderModel>((await Single(7, s.Page.PAG_ID, p => true)).PACK_Object);
            Assert.Equal(new[] { s.First.PAG_ID, s.Second.PAG_ID }, order.items.Select(i => i.id));

            var container = await publish.AddPackageAsync(new AddInput { type = 6, id = s.Outer.CON_ID, note = "c" + t }, user);
            var containerRows = Packages(p => p.PACK_Note == "c" + t);
            // Packaging outer covers it and its two inner containers, but not the other root
            // container.
            Assert.Equal(new[] { s.Outer.CON_ID, s.Inner1.CON_ID, s.Inner2.CON_ID }, containerRows.Where(p => p.PACK_Type == 6).Select(p => p.PACK_ContainerID.Value));
            Assert.Equal("Onaya gönderildi, paket numaraları: " + string.Join(",", containerRows.Select(p => p.PACK_ID.ToString()).OrderBy(x => x)), container.Data);
        }

        [Fact]
        public async Task J44_unknown_ids_an_unpackaged_page_and_an_unknown_type_are_refused()
        {
            using var scope = _app.Scope();
            var publish = _app.Get<IPublishService>(scope);
            var t = Guid.NewGuid().ToString("N")[..8];
            var s = Build(t);
            // Counted before the refusals so the final assert shows none of them wrote a row.
            var before = Packages(p => true).Count;

            // Types 1 to 7 with an unknown id fail with ContentNotFound; only the container
            // message omits the id.
            foreach (var (type, message) in new[] { (1, "Sayfa bulunamadı id: 999999"), (2, "Menü bulunamadı (id: 999999)"), (3, "Dosya bulunamadı (id: 999999)"),
                (4, "Ayar bulunamadı (id: 999999)"), (5, "Sayfadaki bileşen bulunamadı (id: 999999)"), (6, "Container bulunamadı"), (7, "Üst sayfa bulunamadı (id: 999999)") })
            {
                var result = await publish.AddPackageAsync(new AddInput { type = type, id = 999999 }, 1);
                Assert.Equal((false, message, Messages.ContentNotFound), (result.Success, result.Message, result.ErrorCode));
            }
            // This fresh page has no package yet, so packaging its pcom alone is refused.
            var unpackaged = await publish.AddPackageAsync(new AddInput { type = 5, id = s.Pcom.PCOM_ID }, 1);
            Assert.Equal((Messages.PublishPageNotPackaged, Messages.Error), (unpackaged.Message, unpackaged.ErrorCode));
            // First has no child pages, so there is nothing to order.
            Assert.Equal("Bu seviyede sıralanacak sayfa yok.", (await publish.AddPackageAsync(new AddInput { type = 7, id = s.First.PAG_ID }, 1)).Message);
            Assert.Equal("Geçersiz paket tipi", (await publish.AddPackageAsync(new AddInput { type = 9, id = s.Page.PAG_ID }, 1)).Message);
            Assert.Equal(before, Packages(p => true).Count);
        }

        [Fact]
        public async Task J45_approval_queue_by_status_pages_and_last_approved()
        {
            using var scope = _app.Scope();
            var publish = _app.Get<IPublishService>(scope);
            var t = Guid.NewGuid().ToString("N")[..8];
            var s = Build(t);
            int user = AdminId();
            await publish.AddPackageAsync(new AddInput { type = 1, id = s.Page.PAG_ID, onlyPage = true }, user);
            await publish.AddPackageAsync(new AddInput { type = 1, id = s.Page.PAG_ID, onlyPage = true }, user);
            await publish.AddPackageAsync(new AddInput { type = 1, id = s.First.PAG_ID, onlyPage = true }, user);
            // The list comes newest first: added[0] is First's package, and added[1] and added[2]
            // are the page's second and first packages.
            var added = (await publish.GetPackageListByStatusAndPageIdsAsync(0, new[] { s.Page.PAG_ID, s.First.PAG_ID })).Data;
            Assert.Equal(3, added.Count);
            Assert.Contains((await publish.GetPackageListByStatusAsync(0)).Data, p => p.PACK_ID == added[0].PACK_ID);

            var older = added[2];
            older.PACK_Status = 1;
            older.PACK_ApproveDate = DateTime.Now;
            // Only this package gets an approval date; the range update below sets the status of
            // the other two alone.
            Assert.Equal(Messages.Update, (await publish.UpdatePackageAsync(older)).Message);
            foreach (var p in added.Take(2))
                p.PACK_Status = 1;
            await publish.UpdatePackagesRangeAsync(added.Take(2));

            var last = (await publish.GetLastApprovedPackagesByPageIdsAsync(new[] { s.Page.PAG_ID, s.First.PAG_ID })).Data;
            // The last approved package per page is the newest one, so the page gives added[1]
            // instead of added[2], and First gives added[0].
            Assert.Equal(new[] { added[0].PACK_ID, added[1].PACK_ID }, last.Select(p => p.PACK_ID).OrderByDescending(x => x));
            Assert.Equal(added[1].PACK_ID, (await publish.GetLastApprovedPackageByPageIdAsync(s.Page.PAG_ID)).Data.PACK_ID);
            var stored = (await publish.GetPackageByIdAsync(older.PACK_ID)).Data;
            Assert.Equal((1, true), (stored.PACK_Status, stored.PACK_ApproveDate.HasValue));
            // Every package of the page is now approved, so none is left at status 0.
            Assert.Empty((await publish.GetPackageListByStatusAndPageIdsAsync(0, new[] { s.Page.PAG_ID })).Data);

            // A menu with no packages gives null data instead of a failure.
            Assert.Null((await publish.GetLastApprovedPackageByMenuIdAsync(s.Menu.MNU_ID)).Data);
            var missing = await publish.GetPackageByIdAsync(-1);
            Assert.Equal(("Paket bulunamadı", Messages.ContentNotFound), (missing.Message, missing.ErrorCode));
        }

        [Fact]
        public async Task J46_content_for_publishing_is_read_with_its_trees()
        {
            using var scope = _app.Scope();
            var publish = _app.Get<IPublishService>(scope);
            var s = Build(Guid.NewGuid().ToString("N")[..8]);

            // The second argument is null. The root containers come back in id order, each with
            // its sub-containers.
            var containers = publish.GetRecursiveContainersAndComponents(s.Page.PAG_ID, null);
            Assert.Equal(new[] { s.Outer.CON_ID, s.Other.CON_ID }, containers.Select(c => c.Id));
            Assert.Equal(new[] { s.Inner1.CON_ID, s.Inner2.CON_ID }, containers[0].SubContainers.Select(c => c.Id));
            Assert.Equal(2, (await publish.GetPageContainerByIdAsync(s.Outer.CON_ID)).Data.SubList.Count);
            Assert.Equal(2, publish.GetPageContainerByID(s.Outer.CON_ID).Data.SubList.Count);
            var pcom = (await publish.GetPageComponentByIdAsync(s.Pcom.PCOM_ID)).Data;
            // The child placed component comes back with its component loaded.
            Assert.Equal((s.Child.PCOM_ID, s.FileComponent.COM_Slug), (pcom.subPcoms.Single().PCOM_ID, pcom.subPcoms.Single().PComponent.COM_Slug));
            Assert.Contains((await publish.GetPageComponentListAsync()).Data, p => p.PCOM_ID == s.Pcom.PCOM_ID && p.subPcoms.Single().PCOM_ID == s.Child.PCOM_ID);

            Assert.Equal(s.Page.PAG_Slug, (await publish.GetPageByIdAsync(s.Page.PAG_ID)).Data.PAG_Slug);
            Assert.Equal(s.Page.PAG_Slug, publish.GetPageByID(s.Page.PAG_ID).Data.PAG_Slug);
            Assert.Equal(s.Type.PGT_Name, (await publish.GetPageTypeAsync(s.Type.PGT_ID)).Data.PGT_Name);
            Assert.Contains((await publish.GetPageListAsync()).Data, p => p.PAG_ID == s.First.PAG_ID);
            Assert.Contains((await publish.GetMenuListAsync()).Data, m => m.MNU_ID == s.SubMenu.MNU_ID);
            Assert.Contains(publish.GetMenuList().Data, m => m.MNU_ID == s.Menu.MNU_ID);
            Assert.Contains((await publish.GetComponentListAsync()).Data, c => c.COM_ID == s.FileComponent.COM_ID);
            Assert.Contains((await publish.GetFileListAsync()).Data, f => f.FL_ID == s.File.FL_ID);
            Assert.Contains((await publish.GetFileTypeListAsync()).Data, f => f.FLT_ID == s.Folder.FLT_ID);
            Assert.Contains((await publish.GetSettingListAsync()).Data, x => x.SET_ID == s.Setting.SET_ID);

            // A missing page or page type fails; a missing container or placed component is empty.
            Assert.Equal(("Sayfa bulunamadı", Messages.ContentNotFound), ((await publish.GetPageByIdAsync(-1)).Message, publish.GetPageByID(-1).ErrorCode));
            Assert.Equal("Sayfa tipi bulunamadı", publish.GetPageType(-1).Message);
            // The missing placed component comes back as an empty entity whose id is 0.
            Assert.Equal((true, 0), ((await publish.GetPageContainerByIdAsync(-1)).Success, (await publish.GetPageComponentByIdAsync(-1)).Data.PCOM_ID));
        }
    }
}
