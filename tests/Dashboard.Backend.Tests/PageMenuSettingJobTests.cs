/*
 * Drives the page, menu, setting, page-type, sitemap, dashboard, log and localization services
 * resolved from a fixture scope, and checks their answers and the rows they leave. The classes in
 * the "app" collection run one after another on one fixture and database, so rows from other tests
 * and earlier runs can be present. Each test therefore adds a Tag suffix to its names and asserts
 * only on its own rows, except where it counts whole tables. AddPage is the common way pages are
 * created, and the tests build parent chains with the ids it returns.
 */
using System.Security.Claims;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Jobs J40–J43, J55, J56, J60, J61, J63: pages, menus, settings, page types, sitemap, blog
    /// links, dashboard counts, audit log and localized messages, through the program's services.
    /// </summary>
    [Collection("app")]
    public class PageMenuSettingJobTests
    {
        private readonly AppFixture _app;
        public PageMenuSettingJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// Returns the first 8 characters of a new Guid in "N" format, such as "3f9a0c1b", used as
        /// a unique suffix for names and slugs.
        /// </summary>
        private static string Tag() => Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Adds a page whose title equals its slug, with publish status 0, and asserts success. It
        /// returns the stored page with its id so that later pages can use it as their parent.
        /// </summary>
        private static Page AddPage(IPageService pages, string slug, int? parentId = null, int status = 1, int? typeId = null, string lang = "tr")
        {
            var result = pages.Add(new Page { PAG_Title = slug, PAG_Slug = slug, PAG_ParentID = parentId, PAG_Status = status, PAG_TypeID = typeId, PAG_Lang = lang, PAG_PublishStatus = 0, PAG_CreateDate = DateTime.Now });
            Assert.True(result.Success);
            return result.Data;
        }

        [Fact]
        public async Task J40_pages_are_written_read_and_resolved_to_full_urls()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var t = Tag();
            // The type's components "a,b" and HasSubPage 1 reappear on the leaf later, as
            // PageComponents a|b and as HasSubPage in the autocomplete list.
            var type = (await _app.Get<IPageTypeService>(scope).Add(new PageType { PGT_Name = "leaf " + t, PGT_Components = "a,b", PGT_HasSubPage = 1, PGT_Status = 1 })).Data;
            var root = AddPage(pages, "root-" + t);
            var child = AddPage(pages, "child-" + t, root.PAG_ID);
            var leaf = AddPage(pages, "leaf-" + t, child.PAG_ID, typeId: type.PGT_ID);
            // A passive child under root. GetSubPageList counts it, but GetPageListByParentId and
            // GetSubpageCount leave it out.
            var passiveChild = AddPage(pages, "off-" + t, root.PAG_ID, status: 0);
            // 0 is also stored as "no parent".
            var zeroRoot = AddPage(pages, "zero-" + t, 0);

            // The full URL joins the slugs from the root down with "/".
            Assert.Equal($"root-{t}/child-{t}/leaf-{t}", pages.GetFullUrlForPage(leaf.PAG_ID));
            Assert.Equal($"root-{t}/child-{t}/leaf-{t}", pages.GetFullSlug(leaf));
            // Leading and trailing slashes and the query string are ignored when resolving a URL.
            Assert.Equal(leaf.PAG_ID, pages.GetPageWithUrl($"/root-{t}/child-{t}/leaf-{t}/?x=1").PAG_ID);
            Assert.Equal(child.PAG_ID, pages.GetPageBySlugAndParentSlug("child-" + t, "root-" + t).PAG_ID);
            Assert.Equal(new[] { child.PAG_ID }, pages.GetPageListByParentId(root.PAG_ID).Select(p => p.PAG_ID));
            Assert.Equal(2, pages.GetSubPageList(root.PAG_ID).Data.Count);
            Assert.Equal(1, pages.GetSubpageCount(root));
            // With false, the ancestors are returned root first without the page itself.
            Assert.Equal(new[] { root.PAG_ID, child.PAG_ID }, pages.GetAllParentPages(leaf, false).Select(p => p.PAG_ID));
            var roots = pages.GetRootPages();
            // Root pages, including one stored with parent 0, carry their slug as Preview.
            Assert.Equal(("root-" + t, "zero-" + t), (roots.Single(p => p.PAG_ID == root.PAG_ID).Preview, roots.Single(p => p.PAG_ID == zeroRoot.PAG_ID).Preview));
            var listed = pages.GetList(isAutoCompleteSearch: true).Data;
            // In autocomplete mode the title becomes "title - (full url)"; the title equals the
            // slug here.
            Assert.Equal(($"leaf-{t} - (root-{t}/child-{t}/leaf-{t})", 1), (listed.Single(p => p.PAG_ID == leaf.PAG_ID).PAG_Title, listed.Single(p => p.PAG_ID == leaf.PAG_ID).HasSubPage));

            child.PAG_Title = "renamed-" + t;
            Assert.True(pages.Update(child).Success);
            // Pages are deleted outright: Delete returns true and the row is gone, unlike page
            // types in J43.
            Assert.True(pages.Delete(passiveChild).Data);
            using (var db = new DashboardContext())
            {
                Assert.Equal("renamed-" + t, db.PAG_PAGE.Single(p => p.PAG_ID == child.PAG_ID).PAG_Title);
                Assert.False(db.PAG_PAGE.Any(p => p.PAG_ID == passiveChild.PAG_ID));
            }
            // fullslug replaces PAG_Slug with the full path, withlang appends " (tr)" to the
            // title, and PageComponents is split from the type's comma list.
            var detail = pages.GetById(leaf.PAG_ID, fullslug: true, isAutoCompleteSearch: false, withlang: true);
            Assert.Equal($"root-{t}/child-{t}/leaf-{t}", detail.Data.PAG_Slug);
            Assert.Equal(($"leaf-{t} (tr)", "a|b"), (detail.Data.PAG_Title, string.Join("|", detail.Data.PageComponents)));

            // A slug shared under two parents is found under the named one.
            AddPage(pages, "shared-" + t, root.PAG_ID);
            // The same slug under root and under child resolves to the one whose parent slug is
            // named.
            Assert.Equal(AddPage(pages, "shared-" + t, child.PAG_ID).PAG_ID, pages.GetPageBySlugAndParentSlug("shared-" + t, "child-" + t).PAG_ID);

            // An unknown id or slug.
            Assert.Null(pages.GetPageById(-1));
            Assert.False(pages.GetById(-1, false, false, false).Success);
            Assert.Null(pages.GetPageWithUrl($"root-{t}/nothing-{t}"));
            Assert.Null(pages.GetPageBySlugAndParentSlug("nothing-" + t, null));
        }

        [Fact]
        public async Task J40_url_rules_en_home_reserved_segments_prefixes_passive_ancestors_and_type_6()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var types = _app.Get<IPageTypeService>(scope);
            var t = Tag();
            // Page type 6 is added with its explicit id only when it does not exist yet.
            if (types.GetById(6) == null)
                Assert.True((await types.Add(new PageType { PGT_ID = 6, PGT_Name = "type 6", PGT_Slug = "type-6", PGT_Status = 1 })).Success);

            // Reuses an existing en/homepage, or else creates an "en" root in English with a
            // "homepage" child.
            var en = pages.GetPageWithUrl("en/homepage") ?? AddPage(pages, "homepage", AddPage(pages, "en", lang: "en").PAG_ID, lang: "en");
            var blog = AddPage(pages, "blog");
            var post = AddPage(pages, "post-" + t, blog.PAG_ID);
            var passive = AddPage(pages, "passive-" + t, status: 0);
            AddPage(pages, "under-passive-" + t, passive.PAG_ID);
            var typed = AddPage(pages, "typed-" + t, typeId: 6);
            AddPage(pages, "under-six-" + t, typed.PAG_ID);
            AddPage(pages, "coach-" + t, AddPage(pages, "egitmenler").PAG_ID);
            // 0 is also stored as "no parent".
            var underZero = AddPage(pages, "under-zero-" + t, AddPage(pages, "zero-" + t, 0).PAG_ID);

            // The bare "en" URL resolves to the homepage under it, not to the "en" page.
            Assert.Equal(en.PAG_ID, pages.GetPageWithUrl("en").PAG_ID);
            // A post under "blog" resolves by its own slug alone, without the "blog" segment.
            Assert.Equal(post.PAG_ID, pages.GetPageWithUrl("post-" + t).PAG_ID);
            // A page under a passive ancestor does not resolve.
            Assert.Null(pages.GetPageWithUrl($"passive-{t}/under-passive-{t}"));
            // A page under a type-6 page does not resolve.
            Assert.Null(pages.GetPageWithUrl($"typed-{t}/under-six-{t}"));
            // A page under an "egitmenler" page does not resolve by its full path.
            Assert.Null(pages.GetPageWithUrl("egitmenler/coach-" + t));
            // A page stored with parent 0 behaves as a root in URL resolution.
            Assert.Equal(underZero.PAG_ID, pages.GetPageWithUrl($"zero-{t}/under-zero-{t}").PAG_ID);
        }

        [Fact]
        public void J40_allowed_pages_keep_pages_under_a_Pages_claim()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var t = Tag();
            var root = AddPage(pages, "allowed-" + t);
            var child = AddPage(pages, "allowed-child-" + t, root.PAG_ID);
            var other = AddPage(pages, "other-" + t);
            var list = new List<Page> { root, child, other };

            // Builds a request whose user has one "Pages" claim per argument.
            HttpContext With(params string[] claims) => new DefaultHttpContext
            {
                User = new ClaimsPrincipal(new ClaimsIdentity(claims.Select(c => new Claim("Pages", c)), "test"))
            };
            // A claim for root keeps root and its child but drops the unrelated page, so
            // descendants are allowed through their ancestor.
            Assert.Equal(new[] { root.PAG_ID, child.PAG_ID }, pages.GetAllowedPages(list, With(root.PAG_ID.ToString())).Select(p => p.PAG_ID));
            // With no "Pages" claims, nothing is filtered out.
            Assert.Equal(3, pages.GetAllowedPages(list, With()).Count);
            // A claim that is no number leaves no id to match.
            Assert.Empty(pages.GetAllowedPages(list, With(root.PAG_ID.ToString(), "x")));
        }

        [Fact]
        public async Task J41_menus_are_listed_ordered_copied_updated_and_deleted()
        {
            using var scope = _app.Scope();
            var menus = _app.Get<IMenuService>(scope);
            var t = Tag();
            // The children are added out of order, and the one with order 1 is passive.
            var top = (await menus.Add(new Menu { MNU_Title = "Top", MNU_Slug = "menu-" + t, MNU_Status = 1 })).Data;
            var second = (await menus.Add(new Menu { MNU_Title = "Second", MNU_ParentID = top.MNU_ID, MNU_Order = 2, MNU_Status = 1, MNU_Slug = "second-" + t })).Data;
            var first = (await menus.Add(new Menu { MNU_Title = "First", MNU_ParentID = top.MNU_ID, MNU_Order = 1, MNU_Status = 0, MNU_Slug = "first-" + t })).Data;

            // Sub-menus sort by MNU_Order: Asc gives first (1), second (2), and Desc reverses
            // that. Active drops the passive one.
            Assert.Equal(new[] { first.MNU_ID, second.MNU_ID }, menus.GetSubMenu(top, Enums.Status.All, Enums.ListOrder.Asc).Select(m => m.MNU_ID));
            Assert.Equal(new[] { second.MNU_ID, first.MNU_ID }, menus.GetSubMenu(top, Enums.Status.All, Enums.ListOrder.Desc).Select(m => m.MNU_ID));
            Assert.Equal(new[] { second.MNU_ID }, menus.GetSubMenu(top, Enums.Status.Active).Select(m => m.MNU_ID));
            // GetSubList counts both children whatever their status.
            Assert.Equal(2, (await menus.GetSubList(top.MNU_ID)).Data.Count);
            Assert.Equal(top.MNU_ID, menus.GetMenuBySlug("menu-" + t).MNU_ID);
            Assert.Contains((await menus.GetList()).Data, m => m.MNU_ID == second.MNU_ID);

            // The copy is made before the rename and the delete, and below it still holds "First"
            // and "Second", so Copy writes rows of its own, and it keeps the source's slug.
            var copy = (await menus.Copy(top, null)).Data;
            second.MNU_Title = "Second renamed";
            Assert.Equal(Messages.Update, (await menus.Update(second)).Message);
            Assert.Equal(Messages.Delete, (await menus.Delete(first)).Message);
            using (var db = new DashboardContext())
            {
                Assert.Equal(new[] { "First", "Second" }, db.MNU_MENU.Where(m => m.MNU_ParentID == copy.MNU_ID).OrderBy(m => m.MNU_Order).Select(m => m.MNU_Title));
                Assert.Equal("menu-" + t, db.MNU_MENU.Single(m => m.MNU_ID == copy.MNU_ID).MNU_Slug);
                Assert.Equal("Second renamed", (await menus.GetByIdAsync(second.MNU_ID)).Data.MNU_Title);
                Assert.False(db.MNU_MENU.Any(m => m.MNU_ID == first.MNU_ID));
            }
            // A copy placed under its own source holds the source's children once.
            var under = (await menus.Copy(top, top.MNU_ID)).Data;
            using (var db = new DashboardContext())
                Assert.Equal(new[] { "Second renamed" }, db.MNU_MENU.Where(m => m.MNU_ParentID == under.MNU_ID).Select(m => m.MNU_Title));

            var missing = menus.GetById(-1);
            // The synchronous GetById reports a missing menu with its own text and the shared
            // not-found code.
            Assert.Equal(("Menu not found.", Messages.ContentNotFound), (missing.Message, missing.ErrorCode));
        }

        [Fact]
        public async Task J42_settings_by_name_id_parent_and_their_writes()
        {
            using var scope = _app.Scope();
            var settings = _app.Get<ISettingService>(scope);
            var t = Tag();
            var parent = (await settings.Add(new Setting { SET_Name = "group-" + t, SET_Status = 1 })).Data;
            var on = (await settings.Add(new Setting { SET_Name = "on-" + t, SET_Value = "1", SET_Status = 1, SET_ParentID = parent.SET_ID })).Data;
            var off = (await settings.Add(new Setting { SET_Name = "off-" + t, SET_Value = "0", SET_Status = 0, SET_ParentID = parent.SET_ID })).Data;

            // Children by parent include only active settings; the passive one is left out.
            Assert.Equal(new[] { on.SET_ID }, (await settings.GetListByParentId(parent.SET_ID)).Data.Select(s => s.SET_ID));
            Assert.Equal(on.SET_ID, (await settings.GetByName("on-" + t)).Data.SET_ID);
            // GetBySlug matches the setting name.
            Assert.Equal(on.SET_ID, settings.GetBySlug("on-" + t).SET_ID);
            // The full list includes passive settings.
            Assert.Contains((await settings.GetList()).Data, s => s.SET_ID == off.SET_ID);
            on.SET_Value = "2";
            Assert.Equal(Messages.Update, (await settings.Update(on)).Message);
            // Settings are deleted outright, as the row check below shows.
            Assert.True((await settings.Delete(off)).Data);
            using (var db = new DashboardContext())
            {
                Assert.Equal("2", db.SET_SETTING.Single(s => s.SET_ID == on.SET_ID).SET_Value);
                Assert.False(db.SET_SETTING.Any(s => s.SET_ID == off.SET_ID));
            }

            var missing = await settings.GetById(-1);
            Assert.Equal(("Setting bulunamadı", Messages.ContentNotFound), (missing.Message, missing.ErrorCode));
            // An unknown name gives an unsuccessful result rather than null.
            Assert.False((await settings.GetByName("nothing-" + t)).Success);
        }

        [Fact]
        public async Task J43_page_types_list_active_ones_and_delete_softly()
        {
            using var scope = _app.Scope();
            var types = _app.Get<IPageTypeService>(scope);
            var t = Tag();
            var active = (await types.Add(new PageType { PGT_Name = "active " + t, PGT_Slug = "active-" + t, PGT_Status = 1 })).Data;
            var passive = (await types.Add(new PageType { PGT_Name = "passive " + t, PGT_Slug = "passive-" + t, PGT_Status = 0 })).Data;

            // Only active types are listed here, while GetList below includes passive ones.
            var listed = (await types.GetActivePageTypes()).Data.Select(p => p.PGT_ID).ToList();
            Assert.Contains(active.PGT_ID, listed);
            Assert.DoesNotContain(passive.PGT_ID, listed);
            Assert.Contains((await types.GetList()).Data, p => p.PGT_ID == passive.PGT_ID);
            active.PGT_Components = "a,b";
            Assert.True((await types.Update(active)).Success);
            // Delete reports true but keeps the row with status 0 and the components it was
            // updated with.
            Assert.True((await types.Delete(active.PGT_ID)).Data);
            var row = types.GetById(active.PGT_ID);
            Assert.Equal((0, "a,b"), (row.PGT_Status, row.PGT_Components));

            var missing = await types.Delete(-1);
            // Deleting an unknown id gives its own message and the not-found code.
            Assert.Equal(("PageType not found", Messages.ContentNotFound), (missing.Message, missing.ErrorCode));
        }

        [Fact]
        public async Task J55_sitemap_knows_active_pages_and_uploads()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var sitemap = _app.Get<ISitemapService>(scope);
            var t = Tag();
            AddPage(pages, "map-on-" + t);
            AddPage(pages, "map-off-" + t, status: 0);
            // An "anasayfa" page is created only when none exists, before the sitemap is cached.
            if (pages.GetPageBySlug("anasayfa") == null)
                AddPage(pages, "anasayfa");
            // The cache is filled after the pages exist, so the checks below see them.
            sitemap.CacheSitemap();

            // A path ending in the active slug matches even with an extra leading segment and a
            // query string.
            Assert.True(await sitemap.CheckSitemap($"/section/map-on-{t}?q=1"));
            // A passive page is not in the sitemap.
            Assert.False(await sitemap.CheckSitemap("/map-off-" + t));
            // Paths under /uploads pass, whether or not the file exists, as does the empty path.
            Assert.True(await sitemap.CheckSitemap("/uploads/any.png"));
            Assert.True(await sitemap.CheckSitemap(""));
        }

        [Fact]
        public void J56_blog_detail_links_come_from_the_placed_component_tree()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var t = Tag();
            var page = AddPage(pages, "blog-post-" + t);
            var bare = AddPage(pages, "bare-" + t);
            using var db = new DashboardContext();
            // Finds each component by slug or adds it, keyed by slug; SaveChanges below assigns
            // ids to new ones.
            var components = new[] { "blog-detay", "item_links", "item_link", "item_id", "item_title", "item_order" }
                .ToDictionary(s => s, s => db.COM_COMPONENT.FirstOrDefault(c => c.COM_Slug == s) ?? db.COM_COMPONENT.Add(new Component { COM_Slug = s, COM_Name = s, COM_Status = 1 }).Entity);
            db.SaveChanges();
            // Places one component on the page and saves it at once, so its id can be the parent
            // of the next placement.
            PageComponent Place(string slug, int? parent, int order = 0, string value = null)
            {
                var pcom = db.PCOM_PAGE_COMPONENT.Add(new PageComponent { PCOM_PageID = page.PAG_ID, PCOM_ComponentID = components[slug].COM_ID, PCOM_ParentID = parent, PCOM_Order = order, PCOM_Value = value, PCOM_Status = 1 }).Entity;
                db.SaveChanges();
                return pcom;
            }
            // Builds the tree blog-detay > item_links > item_link, with each item_link holding
            // item_id, item_title and item_order values.
            var links = Place("item_links", Place("blog-detay", null).PCOM_ID);
            // Links are placed b before a, so the sorted result below shows that ordering comes
            // from the order value, not from insertion.
            foreach (var (id, title, order) in new[] { ("b", "Second", 2), ("a", "First", 1) })
            {
                var link = Place("item_link", links.PCOM_ID, order);
                Place("item_id", link.PCOM_ID, value: id + t);
                Place("item_title", link.PCOM_ID, value: title);
                Place("item_order", link.PCOM_ID, value: order.ToString());
            }

            var manager = _app.Get<IPageServicesManager>(scope);
            var result = manager.GetBlogDetailComponentLinks(page.PAG_ID);
            Assert.True(result.success);
            Assert.Equal(new[] { ("a" + t, "First", 1), ("b" + t, "Second", 2) }, result.data.List.Select(l => (l.Id, l.Title, l.Order)));

            // A page with no blog-detay placement is refused.
            var none = manager.GetBlogDetailComponentLinks(bare.PAG_ID);
            Assert.Equal((false, "Blog detay bileşeni bulunamadı"), (none.success, none.message));
        }

        [Fact]
        public async Task J60_dashboard_counts_pages_by_status_and_language_and_keeps_them_an_hour()
        {
            using var scope = _app.Scope();
            var pages = _app.Get<IPageService>(scope);
            var t = Tag();
            AddPage(pages, "count-tr-" + t);
            AddPage(pages, "count-en-" + t, lang: "en");
            // Status -1 counts as passive. Status 0 falls in neither count (> 0 or < 0), yet the
            // total is active + passive.
            AddPage(pages, "count-off-" + t, status: -1);
            // Removing the cache key makes the first call compute fresh counts.
            _app.Get<IMyMemoryCache>(scope).Remove("dashboard_infos");
            var manager = _app.Get<IDashboardManager>(scope);

            var counts = JObject.FromObject((await manager.GetDashboardInfos()).data);
            using (var db = new DashboardContext())
            {
                int active = db.PAG_PAGE.Count(p => p.PAG_Status > 0), passive = db.PAG_PAGE.Count(p => p.PAG_Status < 0);
                Assert.Equal(active, (int)counts["activePagesCount"]);
                Assert.Equal(passive, (int)counts["passivePagesCount"]);
                Assert.Equal(db.PAG_PAGE.Count(p => p.PAG_Status > 0 && p.PAG_Lang == "tr"), (int)counts["activeTrPagesCount"]);
                Assert.Equal(db.PAG_PAGE.Count(p => p.PAG_Status > 0 && p.PAG_Lang == "en"), (int)counts["activeEnPagesCount"]);
                Assert.Equal(active + passive, (int)counts["totalPagesCount"]);
            }
            AddPage(pages, "count-later-" + t);
            // A page is added after the first call, yet the second call returns identical counts,
            // so they come from the cache.
            Assert.Equal(counts, JObject.FromObject((await manager.GetDashboardInfos()).data));
        }

        [Fact]
        public async Task J61_audit_log_is_filtered_by_type_date_page_and_paged()
        {
            using var scope = _app.Scope();
            var page = AddPage(_app.Get<IPageService>(scope), "logged-" + Tag());
            var logs = _app.Get<ILogService>(scope);
            int adminId;
            using (var db = new DashboardContext())
                adminId = db.USR_USER.Single(u => u.USR_Email == API.Seed.AdminEmail).USR_ID;
            // Two log rows on the page: an Info "Update" with old and new objects, and an Error
            // "Delete" without them.
            logs.AddLog(adminId.ToString(), "PAG_PAGE", "Update", page.PAG_ID, true, Enums.LogType.Info, "127.0.0.1", new { a = 1 }, new { a = 2 }, page.PAG_ID);
            logs.AddLog(adminId.ToString(), "PAG_PAGE", "Delete", page.PAG_ID, false, Enums.LogType.Error, "127.0.0.1", null, null, page.PAG_ID);
            var manager = _app.Get<ILogManager>(scope);
            var today = DateTime.Now.ToString("dd.MM.yyyy");

            // The arguments are page number, type (0 for all), start and end dates as dd.MM.yyyy,
            // page size and record id. A range from today to tomorrow catches both rows.
            var all = JObject.FromObject((await manager.GetLogsWithFilter(1, 0, today, DateTime.Now.AddDays(1).ToString("dd.MM.yyyy"), 30, page.PAG_ID)).data);
            Assert.Equal(2, (int)all["totalData"]);
            var newest = all["data"][0];
            // Entries are newest first, so "Delete" leads, with the admin's email and the type
            // name "Hata".
            Assert.Equal(("Delete", API.Seed.AdminEmail, "Hata"), ((string)newest["value"]["recordType"], (string)newest["userName"], (string)newest["typeName"]));
            // Filtering by Info leaves only "Update", and page 0 returns the first page.
            var info = JObject.FromObject((await manager.GetLogsWithFilter(0, (int)Enums.LogType.Info, null, null, 30, page.PAG_ID)).data);
            Assert.Equal(("Update", 1), ((string)info["data"][0]["value"]["recordType"], (int)info["totalData"]));
            // Page 2 with size 1 gives the older entry, while totalData still counts both.
            var second = JObject.FromObject((await manager.GetLogsWithFilter(2, 0, null, null, 1, page.PAG_ID)).data);
            Assert.Equal(("Update", 2), ((string)second["data"][0]["value"]["recordType"], (int)second["totalData"]));

            var detail = JObject.FromObject((await manager.GetByIdAsync((int)info["data"][0]["id"])).data);
            // The stored objects come back as formatted JSON text, hence the space after each
            // colon.
            Assert.Contains("\"a\": 1", (string)detail["oldvalue"]);
            Assert.Contains("\"a\": 2", (string)detail["newvalue"]);
            Assert.True((await manager.GetLogsAsync()).success);

            // A range with no rows reports failure with a message rather than an empty list.
            var none = await manager.GetLogsWithFilter(1, 0, "01.01.2000", "02.01.2000", 30, page.PAG_ID);
            Assert.Equal((false, "Loglar getirilirken bir hata oluştu."), (none.success, none.message));
            Assert.Equal("Log getirilemedi", (await manager.GetByIdAsync(-1)).message);
        }

        [Fact]
        public void J63_messages_come_from_the_language_files_and_unknown_keys_fall_back_to_the_key()
        {
            using var scope = _app.Scope();
            var localization = _app.Get<ILocalizationService>(scope);
            // The Turkish text matches the Messages constant, while "en" reads the English file.
            Assert.Equal(Messages.ContentNotFound, localization.GetMessage("ContentNotFound", "tr"));
            Assert.Equal("Content not found.", localization.GetMessage("ContentNotFound", "en"));
            // An unknown key comes back unchanged, and the key "Error" with the unknown language
            // "xx" gives "Error".
            Assert.Equal("NoSuchKey", localization.GetMessage("NoSuchKey", "en"));
            Assert.Equal("Error", localization.GetMessage("Error", "xx"));
        }
    }
}
