/*
 * Runs the publishing flow against the fixture application from both sides. J49 builds one
 * SqlScript from package models, applies it through IPublishService, and checks the rows, the
 * upload files fetched into the local folder, culture-independent date reading and the rollback of
 * a failing script. J47 pushes models to the fixture's remote endpoint through IPublishSyncClient,
 * once in the default file mode and once with FilePublishMode set to Upload. J48 calls that API
 * through IProdService, and J50 reads the remote-server settings. Each test takes a fresh Tag so
 * the rows and upload paths that Build seeds do not clash with other tests sharing the "app"
 * collection.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Dashboard.Backend.Tests.PublishJobTests;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Jobs J47–J50: apply a received package to this database, push packages to the next CMS (the
    /// stand-in), call its API, and the remote-server settings behind both.
    /// </summary>
    [Collection("app")]
    public class PublishApplyPushJobTests
    {
        /// <summary>
        /// The shared fixture injected by the "app" collection; each test opens its own scope from
        /// it and resolves services there.
        /// </summary>
        private readonly AppFixture _app;
        public PublishApplyPushJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// The first 8 of the 32 hex digits of a dashless GUID, used as a suffix in slugs and
        /// upload folders so repeated runs stay apart.
        /// </summary>
        private static string Tag() => Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Resolves both configuration sections and the remote settings from one provider, so every
        /// value comes from the same host, including the Upload-mode host built in J47.
        /// </summary>
        private static (BaseConfig Config, ProxySetting Proxy, RemoteServerSettings Servers) Settings(IServiceProvider services)
        {
            var configuration = services.GetRequiredService<IConfiguration>();
            return (configuration.GetSection("BaseConfig").Get<BaseConfig>(), configuration.GetSection("Proxy").Get<ProxySetting>(),
                services.GetRequiredService<IRemoteServerSettingsProvider>().Get());
        }

        /// <summary>
        /// Expects a link that begins with "uploads/" and cuts off those 8 characters, so
        /// "uploads/pub-ab12cd34/doc.pdf" becomes UploadPath/pub-ab12cd34/doc.pdf.
        /// </summary>
        private static string Local(BaseConfig config, string link, string text = null)
        {
            var path = Path.Combine(config.UploadPath, link["uploads/".Length..]);
            // With text, the directory is created first so WriteAllText does not fail on a missing
            // folder; an existing file is overwritten.
            if (text != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                System.IO.File.WriteAllText(path, text);
            }
            return path;
        }

        [Fact]
        public async Task J49_a_received_package_applies_in_one_transaction_and_fetches_its_files()
        {
            using var scope = _app.Scope();
            var publish = _app.Get<IPublishService>(scope);
            var (config, proxy, servers) = Settings(scope.ServiceProvider);
            var t = Tag();
            var s = Build(t);
            // Seeds the store with the files the menu, file and pcom scripts refer to; each
            // content is name plus tag, so the later reads show which file was fetched.
            foreach (var name in new[] { "menu.png", "doc.pdf", "pcom.png" })
                _app.Store.PutFile($"uploads/pub-{t}/{name}", Encoding.UTF8.GetBytes(name + t));
            int typeId, comId, conId;
            // The new page type, component and container are inserted with explicit ids through
            // identity insert, so each id is one above the table's current maximum.
            using (var db = new DashboardContext())
                (typeId, comId, conId) = (db.PGT_PAGE_TYPE.Max(x => x.PGT_ID) + 1, db.COM_COMPONENT.Max(x => x.COM_ID) + 1, db.CON_CONTAINER.Max(x => x.CON_ID) + 1);

            // The doubled quote is how the model carries an apostrophe; the stored title checked
            // below has a single one.
            var page = new PPage.PageModel(s.Page, s.Type) { title = "It''s applied", link = "/applied-link" };
            var menu = new PMenu.MenuModel(s.SubMenu, new List<Menu>()) { title = "Applied menu" };
            var file = new PFile.FileModel { id = s.File.FL_ID, name = "Applied file", link = s.File.FL_Link, date = "2024-05-06 07:08:09", status = 1, typeChain = new() { new() { id = s.Folder.FLT_ID } } };
            // Attaches the image component to the child so the pcom model carries its component;
            // the pcom.png check below expects that value to be fetched as a file.
            s.Child.PComponent = s.FileComponent;
            var pcom = new PPcom.PcomModel(s.Child) { name = "Applied pcom" };
            var setting = new PSetting.SettingModel(s.Setting) { value = "applied" };
            var order = new PPageOrder.PageOrderModel { parentId = s.Page.PAG_ID, items = { new() { id = s.First.PAG_ID, order = 2 }, new() { id = s.Second.PAG_ID, order = 1 } } };
            // Returns plain SQL text, which is wrapped with FormattableStringFactory.Create when
            // it is added to the script.
            var container = PContainer.PContainerModel.InsertScriptFromContainerModel(new PContainer.PContainerModel { Id = conId, PageId = s.Page.PAG_ID, Name = "Applied", CreateDate = "2024-05-06 07:08:09", Status = 1 }, config);
            // Called with no model and clearAddedNewComIds before any pcom script is built; the
            // refusal test does the same before its own pcom call.
            PPcom.PcomModel.InsertScriptFromPcomModel(null, config, proxy, servers, clearAddedNewComIds: true);

            // Each delete comes before the identity insert that restores the same id. The page and
            // order updates are plain statements, and the new type, component and container rows
            // keep the ids computed above.
            var script = new SqlScript()
                .Add(PPage.PageModel.UpdatePageQuery(page))
                .Add(PMenu.MenuModel.DeleteScriptFromMNU_MENU(menu.id))
                .AddWithIdentityInsert("[dbo].[MNU_MENU]", PMenu.MenuModel.InsertScriptFromMenuModel(menu, config, proxy, servers))
                .Add(PFile.FileModel.DeleteScriptFromFL_FILE(file.id))
                .AddWithIdentityInsert("[dbo].[FL_FILE]", PFile.FileModel.InsertScriptFromFileModel(file, config, proxy, servers))
                .Add(PPcom.PcomModel.DeleteQueryPCOM_PAGE_COMPONENT(pcom.id))
                .AddWithIdentityInsert("[dbo].[PCOM_PAGE_COMPONENT]", PPcom.PcomModel.InsertScriptFromPcomModel(pcom, config, proxy, servers))
                .Add(PSetting.SettingModel.DeleteScriptFromSET_SETTING(setting.id))
                .AddWithIdentityInsert("[dbo].[SET_SETTING]", PSetting.SettingModel.InsertScriptFromSettingModel(setting, config))
                .Add(order.UpdateOrderQuery())
                .AddWithIdentityInsert("[dbo].[PGT_PAGE_TYPE]", PPage.PageTypeModel.AddPageTypeQuery(new PPage.PageTypeModel { id = typeId, name = "O''Brien " + t, status = 1 }))
                .AddWithIdentityInsert("[dbo].[COM_COMPONENT]", PPcom.ComponentModel.AddComponentQuery(new PPcom.ComponentModel { id = comId, typeId = 1, name = "Applied " + t, createDate = "2024-05-06 07:08:09", status = 1 }))
                .AddWithIdentityInsert("[dbo].[CON_CONTAINER]", SqlScript.From(FormattableStringFactory.Create(container)));
            // Runs the whole script as one command; the failure message is passed to the assert so
            // a failed apply shows why.
            var result = await publish.CommandAsync(script);
            Assert.True(result.Success, result.Message);

            using (var db = new DashboardContext())
            {
                Assert.Equal(("It's applied", "/applied-link"), (db.PAG_PAGE.Single(x => x.PAG_ID == s.Page.PAG_ID).PAG_Title, db.PAG_PAGE.Single(x => x.PAG_ID == s.Page.PAG_ID).PAG_Link));
                var menuRow = db.MNU_MENU.Single(x => x.MNU_ID == menu.id);
                // The menu model sets no target, yet the row is expected to hold "_self", and its
                // parent and image are taken from the seeded submenu.
                Assert.Equal(("Applied menu", s.Menu.MNU_ID, $"uploads/pub-{t}/menu.png", "_self"), (menuRow.MNU_Title, menuRow.MNU_ParentID.Value, menuRow.MNU_Image, menuRow.MNU_Target));
                var fileRow = db.FL_FILE.Single(x => x.FL_ID == file.id);
                Assert.Equal(("Applied file", new DateTime(2024, 5, 6, 7, 8, 9)), (fileRow.FL_Name, fileRow.FL_Date));
                Assert.Equal(("Applied pcom", s.Pcom.PCOM_ID), (db.PCOM_PAGE_COMPONENT.Single(x => x.PCOM_ID == pcom.id).PCOM_Name, db.PCOM_PAGE_COMPONENT.Single(x => x.PCOM_ID == pcom.id).PCOM_ParentID.Value));
                Assert.Equal("applied", db.SET_SETTING.Single(x => x.SET_ID == setting.id).SET_Value);
                // The order update gave First order 2 and Second order 1, so sorting by PAG_Order
                // must list Second first.
                Assert.Equal(new[] { s.Second.PAG_ID, s.First.PAG_ID }, db.PAG_PAGE.Where(x => x.PAG_ParentID == s.Page.PAG_ID).OrderBy(x => x.PAG_Order).Select(x => x.PAG_ID));
                Assert.Equal("O'Brien " + t, db.PGT_PAGE_TYPE.Single(x => x.PGT_ID == typeId).PGT_Name);
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), db.COM_COMPONENT.Single(x => x.COM_ID == comId).COM_CreateDate);
                Assert.Equal(s.Page.PAG_ID, db.CON_CONTAINER.Single(x => x.CON_ID == conId).CON_PageID);
            }
            // Each seeded file must now exist in the local upload folder with its tagged content,
            // which shows the insert scripts downloaded it.
            foreach (var name in new[] { "menu.png", "doc.pdf", "pcom.png" })
                Assert.Equal(name + t, System.IO.File.ReadAllText(Local(config, $"uploads/pub-{t}/{name}")));

            // A received model turns back into its row as the script does: the date read as a package date
            // whatever the process culture, a setting's doubled quotes back to single.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // With the day first and the month second, as in the expected value, the models must
            // ignore the en-US culture set here; finally restores the thread's culture for later
            // tests.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            try
            {
                file.date = "05.03.2024 10:00:00";
                Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), file.NewFL_FILEFromFileModel(file).FL_Date);
                Assert.Equal(new DateTime(2024, 3, 5, 10, 0, 0), file.FileModelToFL_FILE(new DAL.Entity.File(), file).FL_Date);
            }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            var quoted = new PSetting.SettingModel(new Setting { SET_Name = "it's", SET_Value = "O'Brien" });
            Assert.Equal(("it's", "O'Brien"), (quoted.SettingModelToSET_SETTING(new Setting(), quoted).SET_Name, quoted.SettingModelToSET_SETTING(new Setting(), quoted).SET_Value));
            Assert.Equal("O'Brien", quoted.NewSET_SETTINGFromSettingModel(quoted).SET_Value);

            // All or nothing: the second statement repeats a menu id, so the page keeps its title.
            page.title = "Never";
            // The menu insert has no preceding delete, so the row applied above still holds its
            // id; Command runs synchronously.
            var failed = publish.Command(new SqlScript().Add(PPage.PageModel.UpdatePageQuery(page)).Add(PMenu.MenuModel.InsertScriptFromMenuModel(menu, config, proxy, servers)));
            Assert.Equal(Messages.Error, failed.ErrorCode);
            Assert.Contains("UNIQUE", failed.Message);
            // The page is read back through the service to confirm the update in the failed script
            // did not persist.
            Assert.Equal("It's applied", publish.GetPageByID(s.Page.PAG_ID).Data.PAG_Title);
        }

        [Fact]
        public void J49_file_fetch_and_identity_insert_refusals()
        {
            using var scope = _app.Scope();
            var (config, proxy, servers) = Settings(scope.ServiceProvider);
            var t = Tag();
            // A minimal file model with id 1 and a one-level folder chain; only the link changes
            // between cases.
            PFile.FileModel File(string link) => new() { id = 1, link = link, typeChain = new() { new() { id = 1 } } };

            // A link missing from the store throws, with a message that begins with "Error
            // downloading file".
            Assert.StartsWith("Error downloading file", Assert.ThrowsAny<Exception>(() => PFile.FileModel.InsertScriptFromFileModel(File($"uploads/pub-{t}/none.pdf"), config, proxy, servers)).Message);
            // An .aspx link is refused with an InvalidOperationException whose message names the
            // file.
            Assert.Equal("Bu dosya türü kabul edilmiyor: x.aspx", Assert.Throws<InvalidOperationException>(() => PFile.FileModel.InsertScriptFromFileModel(File($"uploads/pub-{t}/x.aspx"), config, proxy, servers)).Message);
            // With empty RemoteServerSettings, the missing file produces a different message from
            // the download error above.
            Assert.StartsWith("Dosya bu sunucuda yok", Assert.ThrowsAny<Exception>(() => PFile.FileModel.InsertScriptFromFileModel(File($"uploads/pub-{t}/none.pdf"), config, proxy, new RemoteServerSettings())).Message);
            var errors = new List<string>();
            // The id sits near int.MaxValue so it matches no seeded pcom; the value is a link to a
            // file that does not exist.
            var pcom = new PPcom.PcomModel { id = int.MaxValue - 1, name = "p", value = $"uploads/pub-{t}/none.png", componentModel = new PPcom.ComponentModel { typeId = 10 } };
            PPcom.PcomModel.InsertScriptFromPcomModel(null, config, proxy, servers, clearAddedNewComIds: true);
            // When a downloadErrors list is passed, the failed download does not throw. The script
            // still holds one statement, and the error is recorded as "name (id: n): link ->
            // message".
            Assert.Single(PPcom.PcomModel.InsertScriptFromPcomModel(pcom, config, proxy, servers, downloadErrors: errors).Statements);
            Assert.StartsWith($"p (id: {pcom.id}): uploads/pub-{t}/none.png -> Error downloading file", Assert.Single(errors));
            // Identity insert is refused with an ArgumentException for a table outside those the
            // apply script uses.
            Assert.Throws<ArgumentException>(() => new SqlScript().AddWithIdentityInsert("[dbo].[USR_USER]", SqlScript.From($"SELECT 1;")));
        }

        [Fact]
        public void J47_push_signs_in_and_posts_the_model_to_the_next_cms()
        {
            using var scope = _app.Scope();
            var sync = _app.Get<IPublishSyncClient>(scope);
            var t = Tag();
            var s = Build(t);
            var model = new PPage.PageModel(s.Page, s.Type);

            // Post returns the raw reply text, and the fixture server records each request body
            // under its endpoint name.
            Assert.Contains("\"status\":true", sync.Post(_app.StandInUrl + "/publish/syncpage", model, null));
            Assert.Contains(_app.Store.Received("syncpage"), b => b.Contains($"\"slug\":\"pub-{t}\""));
            // Download mode uploads nothing.
            Assert.Equal((true, null), sync.UploadFilesIfEnabled(_app.StandInUrl, new[] { s.File.FL_Link }));
            Assert.False(_app.Store.HoldsFile(s.File.FL_Link));
            // A server that gives no token.
            var refused = Assert.Throws<InvalidOperationException>(() => sync.Post(_app.StandInUrl + "/publish/syncpage", model, null, prevCMSServer: _app.StandInUrl + "/nowhere"));
            Assert.Contains("oturum açılamadı", refused.Message);
        }

        [Fact]
        public void J47_upload_mode_sends_the_files_first_and_holds_back_a_package_whose_file_is_nowhere()
        {
            // A separate host whose configuration sets FilePublishMode to Upload; disposing it at
            // the end of the test leaves the shared host unchanged.
            using var factory = _app.Factory.WithWebHostBuilder(b => b.UseSetting("BaseConfig:FilePublishMode", "Upload"));
            using var scope = factory.Services.CreateScope();
            var sync = scope.ServiceProvider.GetRequiredService<IPublishSyncClient>();
            var config = Settings(scope.ServiceProvider).Config;
            var t = Tag();
            var s = Build(t);
            // Writes the file locally so upload mode has something to send.
            Local(config, s.File.FL_Link, "doc" + t);
            var file = new PFile.FileModel { id = s.File.FL_ID, name = s.File.FL_Name, link = s.File.FL_Link, typeChain = new() { new() { id = s.Folder.FLT_ID } } };

            // In upload mode the file bytes reach the store along with the posted model.
            Assert.Contains("\"status\":true", sync.Post(_app.StandInUrl + "/publish/syncfile", file, null));
            Assert.True(_app.Store.TryGetFile(s.File.FL_Link, out var held));
            Assert.Equal("doc" + t, Encoding.UTF8.GetString(held));
            Assert.Contains(_app.Store.Received("syncfile"), b => b.Contains(s.File.FL_Link));

            // The submenu's image exists neither locally nor in the store, so this package cannot
            // be completed.
            var menu = new PMenu.MenuModel(s.Menu, new List<Menu> { s.Menu, s.SubMenu });
            var reply = sync.Post(_app.StandInUrl + "/publish/syncmenu", menu, null);
            Assert.Contains("\"success\":false", reply);
            Assert.Contains("Gönderilecek dosya yerelde ve hedefte bulunamadı: " + s.SubMenu.MNU_Image, reply);
            // The refusal comes before the post, so no menu body reaches the server.
            Assert.DoesNotContain(_app.Store.Received("syncmenu"), b => b.Contains("menu-" + t));

            // Once the image exists locally, onlyMissing uploads it; the file already held by the
            // store is accepted too, and the result is (true, null).
            Local(config, s.SubMenu.MNU_Image, "menu" + t);
            Assert.Equal((true, null), sync.UploadFilesIfEnabled(_app.StandInUrl, new[] { s.SubMenu.MNU_Image, s.File.FL_Link }, onlyMissing: true));
            Assert.True(_app.Store.HoldsFile(s.SubMenu.MNU_Image));
        }

        [Fact]
        public void J48_next_cms_api_answers_get_bytes_and_post_and_refuses_other_hosts()
        {
            using var scope = _app.Scope();
            var prod = _app.Get<IProdService>(scope);
            var t = Tag();

            // An absolute address under the fixture URL is posted to, and the server keeps the
            // object under that path.
            Assert.Contains("\"status\":true", prod.HttpPostClient(_app.StandInUrl + "/publish/prod-" + t, new { slug = t }, null));
            // A relative path is expected to reach the same server and return what was posted, as
            // a JSON array.
            Assert.Equal($"[{{\"slug\":\"{t}\"}}]", prod.HttpGetClient("/publish/prod-" + t, null));
            _app.Store.PutFile($"uploads/prod-{t}/a.bin", new byte[] { 1, 2, 3 });
            Assert.Equal(new byte[] { 1, 2, 3 }, prod.HttpGetClientBytes($"/uploads/prod-{t}/a.bin", null));
            // A missing file gives null instead of throwing.
            Assert.Null(prod.HttpGetClientBytes($"/uploads/prod-{t}/none.bin", null));

            // An absolute address on another host, like the protocol-relative "//" form below, is
            // refused with an ArgumentException.
            Assert.StartsWith("Geçersiz servis adresi.", Assert.Throws<ArgumentException>(() => prod.HttpGetClient("http://example.org/x", null)).Message);
            Assert.StartsWith("Geçersiz servis adresi.", Assert.Throws<ArgumentException>(() => prod.HttpGetClientBytes("//example.org/x", null)).Message);
        }

        [Fact]
        public async Task J50_remote_server_settings_come_from_SET_SETTING_rows_with_BaseConfig_fallbacks()
        {
            using var scope = _app.Scope();
            var settings = _app.Get<ISettingService>(scope);
            var configuration = _app.Get<IConfiguration>(scope);
            // The first row has padding in both its name and its value; the second row's value is
            // only whitespace.
            var rows = new[] { new Setting { SET_Name = " PrevServerUsername ", SET_Value = " prev-user ", SET_Status = 1 }, new Setting { SET_Name = "nextCmsPassword", SET_Value = " ", SET_Status = 1 } };
            foreach (var row in rows)
                await settings.Add(row);
            try
            {
                var remote = _app.Get<IRemoteServerSettingsProvider>(scope).Get();
                // The padded username row is used trimmed, while the blank password and the absent
                // rows fall back to the BaseConfig keys. With no row and no fallback,
                // PrevServerPassword comes back empty.
                Assert.Equal((configuration["BaseConfig:NextServer"], configuration["BaseConfig:UploadPathUsername"], configuration["BaseConfig:UploadPathPassword"], configuration["BaseConfig:PrevServer"], "prev-user", ""),
                    (remote.NextCmsUrl, remote.NextCmsUsername, remote.NextCmsPassword, remote.PrevServerUrl, remote.PrevServerUsername, remote.PrevServerPassword));
            }
            finally
            {
                // The rows are removed in finally so other tests that read settings never see
                // them.
                foreach (var row in rows)
                    await settings.Delete(row);
            }
        }
    }
}
