/*
 * Covers the cache invalidation queue and service, the contact form flow, the form and form data
 * services, and mail sending. Results are read both from the database and from StandInStore, which
 * records each cache clear call and each mail that reaches the StandIn host. The cache tests poll
 * the store, because clears queued with EnqueuePageClear are sent without the test awaiting them.
 * The form tests read rows through a new DashboardContext. The mail test first stores SMTP
 * settings that point at the StandIn SMTP port.
 */
using System.Security.Cryptography;
using System.Text;
using Dashboard.Backend.BLL.DTO.Request.Form;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.StandIn;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using File = System.IO.File;

namespace Dashboard.Backend.Tests
{
    /// <summary>J54 front-end cache clearing, J57–J58 forms, J59 mail (J62 backup needs SQL Server: no test).</summary>
    [Collection("app")]
    public class CacheFormMailJobTests
    {
        private readonly AppFixture _app;
        public CacheFormMailJobTests(AppFixture app) => _app = app;

        private async Task<List<CacheClear>> ClearsFor(params string[] targets)
        {
            // Polls up to 100 times at 50 ms intervals, about five seconds in total, until there
            // are at least as many records as targets. It then returns whatever it found, so a
            // short list fails the caller's count assert instead of hanging.
            for (var i = 0; i < 100; i++)
            {
                var found = _app.Store.CacheClears.Where(c => targets.Contains(c.Target)).ToList();
                if (found.Count >= targets.Length) return found;
                await Task.Delay(50);
            }
            return _app.Store.CacheClears.Where(c => targets.Contains(c.Target)).ToList();
        }

        [Fact]
        public async Task J54_the_running_worker_clears_pages_by_token_and_secret_and_ClearAllAsync_clears_everything()
        {
            var queue = _app.Factory.Services.GetRequiredService<ICacheInvalidationQueue>();
            // Each page clear yields two records. The first argument becomes the target of a token
            // call to /cache/clear-page-cache, and the path becomes the target of a secret call to
            // /api/clear-cache, so two pages make four records.
            queue.EnqueuePageClear("j54-a", "/tr/j54-a");
            queue.EnqueuePageClear("j54-b", "/en/j54-b");

            var clears = await ClearsFor("j54-a", "j54-b", "/tr/j54-a", "/en/j54-b");
            Assert.Equal(4, clears.Count);
            Assert.All(clears.Where(c => c.Target.StartsWith("j54")), c => Assert.Equal(("/cache/clear-page-cache", "token"), (c.Path, c.Auth)));
            Assert.All(clears.Where(c => c.Target.StartsWith("/")), c => Assert.Equal(("/api/clear-cache", "secret"), (c.Path, c.Auth)));

            int ClearedAll() => _app.Store.CacheClears.Count(c => c.Path == "/cache/clear" && c.Auth == "token");
            // Counting before and after keeps other tests' /cache/clear calls out of the check;
            // ClearAllAsync adds exactly one.
            var before = ClearedAll();
            await _app.Factory.Services.GetRequiredService<ICacheInvalidationService>().ClearAllAsync();
            Assert.Equal(before + 1, ClearedAll());
        }

        [Fact]
        public async Task J54_a_refused_token_is_retried_with_Basic_and_a_refused_secret_is_only_logged()
        {
            // A second host whose cache token and front-end secret do not match the StandIn
            // settings.
            using var wrong = _app.Factory.WithWebHostBuilder(b => b
                .UseSetting("BaseConfig:CacheToken", "wrong-token")
                .UseSetting("BaseConfig:feCacheClearKey", "wrong-secret"));
            var cache = wrong.Services.GetRequiredService<ICacheInvalidationService>();
            await cache.ClearPageAsync("j54-wrong", "/tr/j54-wrong");
            await cache.ClearAllAsync();

            // The page clear, refused with the token, is recorded once as a basic-auth call. The
            // front-end clear with the wrong secret leaves no record.
            Assert.Equal(("/cache/clear-page-cache", "basic"), _app.Store.CacheClears.Where(c => c.Target == "j54-wrong").Select(c => (c.Path, c.Auth)).Single());
            Assert.DoesNotContain(_app.Store.CacheClears, c => c.Target == "/tr/j54-wrong");
            // ClearAllAsync falls back to basic auth in the same way.
            Assert.Contains(_app.Store.CacheClears, c => c.Path == "/cache/clear" && c.Auth == "basic");
        }

        [Fact]
        public async Task J57_AddContactFormAsync_saves_files_stores_a_row_per_field_encrypts_TCKN_and_refuses_six_files()
        {
            using var scope = _app.Scope();
            var context = new DefaultHttpContext();
            context.Connection.RemoteIpAddress = System.Net.IPAddress.Parse("10.1.2.3");
            _app.Get<IHttpContextAccessor>(scope).HttpContext = context;
            var forms = _app.Get<IFormManager>(scope);
            var request = new ContactFormRequest { name = "J57 Sender", phone = "5550001122", email = "j57@example.test", tckn = "12345678901", message = "Hello", subject = "Question", purpose = "Info", newsletter = true, kvkk = true, condition = false };
            // One PDF with an upper-case extension, and one file whose name contains "../" and has
            // an unknown extension. The first is stored as a GUID plus ".pdf" in lower case, the
            // second as a GUID with no extension.
            var files = new List<IFormFile> { FileJobTests.Upload("cv.PDF", Encoding.UTF8.GetBytes("%PDF j57"), "application/pdf"), FileJobTests.Upload("../evil.p-hp", Encoding.UTF8.GetBytes("<?php"), "text/plain") };

            var result = await forms.AddContactFormAsync(request, files, "tr");
            Assert.Equal((true, "Form başarıyla gönderildi."), (result.success, result.message));

            using var db = new DashboardContext();
            var formId = db.FDT_FORMDATA.Single(d => d.FDT_Name == "Name" && d.FDT_Value == "J57 Sender").FDT_FormID;
            var form = db.FRM_FORM.Single(f => f.FRM_ID == formId);
            Assert.Equal(("İletişim Formu", 1, 0), (form.FRM_Title, form.FRM_Type, form.FRM_Status));
            var rows = db.FDT_FORMDATA.Where(d => d.FDT_FormID == formId).OrderBy(d => d.FDT_ID).ToList();
            // One FormData row per field, in this order: the booleans are stored as
            // "True"/"False", followed by Ip and then one File-N row per file.
            Assert.Equal(new[] { "Name", "Phone", "Email", "TCKN", "Message", "Subject", "Purpose", "Subscription", "KVKK", "Aydınlatma Metni", "Ip", "File-1", "File-2" }, rows.Select(d => d.FDT_Name));
            var value = rows.ToDictionary(d => d.FDT_Name, d => d.FDT_Value);
            Assert.Equal(("5550001122", "True", "False", "10.1.2.3"), (value["Phone"], value["KVKK"], value["Aydınlatma Metni"], value["Ip"]));
            Assert.NotEqual(request.tckn, value["TCKN"]);
            // TCKN is stored encrypted; decrypting with GeneralSettings:EncryptKey gives back the
            // plain value.
            Assert.Equal(request.tckn, Decrypt(value["TCKN"], _app.Get<IConfiguration>(scope)["GeneralSettings:EncryptKey"]));
            Assert.Matches("^[0-9a-f-]{36}\\.pdf$", value["File-1"]);
            Assert.Matches("^[0-9a-f-]{36}$", value["File-2"]);
            // The stored file name is relative to the forms folder that AppFixture sets.
            Assert.Equal("%PDF j57", File.ReadAllText(Path.Combine(_app.Root, "forms", value["File-1"])));

            var formCount = db.FRM_FORM.Count();
            var six = Enumerable.Range(1, 6).Select(i => FileJobTests.Upload($"f{i}.txt", new byte[] { 1 }, "text/plain")).ToList();
            var refused = await forms.AddContactFormAsync(request, six, "tr");
            Assert.Equal((false, "FileUploadError."), (refused.success, refused.message));
            var script = await forms.AddContactFormAsync(request, new List<IFormFile> { FileJobTests.Upload("run.aspx", new byte[] { 1 }, "text/plain") }, "tr");
            Assert.Equal((false, "FileUploadError."), (script.success, script.message));
            // Six files are refused, and so is a single .aspx file. The unchanged count shows that
            // neither attempt added a form.
            Assert.Equal(formCount, db.FRM_FORM.Count());
        }

        private static string Decrypt(string stored, string key)
        {
            // The stored value is Base64 text holding a 16-byte IV followed by AES-CBC ciphertext.
            // The AES key is the SHA-256 of the configured key's UTF-8 bytes.
            var bytes = Convert.FromBase64String(stored);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? ""));
            return Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16)));
        }

        [Fact]
        public async Task J58_FormService_and_FormDataService_add_list_update_and_soft_delete_and_report_an_unknown_id()
        {
            using var scope = _app.Scope();
            var forms = _app.Get<IFormService>(scope);
            var data = _app.Get<IFormDataService>(scope);
            var ids = new List<int>();
            foreach (var title in new[] { "J58 First", "J58 Second" })
            {
                // Two forms, each with two data rows.
                var added = await forms.Add(new Form { FRM_Title = title, FRM_Date = DateTime.Now, FRM_Type = 2, FRM_Status = 1 });
                Assert.True(added.Success, added.Message);
                ids.Add(added.Data.FRM_ID);
                Assert.True(data.AddFormData(new FormData { FDT_FormID = added.Data.FRM_ID, FDT_Name = "Topic", FDT_Value = title + " topic" }));
                Assert.True(data.AddFormData(new FormData { FDT_FormID = added.Data.FRM_ID, FDT_Name = "Email", FDT_Value = "j58@example.test" }));
            }

            // GetListWithFormData loads each form's data rows; filtering by ids keeps other tests'
            // forms out of the check.
            var withData = forms.GetListWithFormData().Data.Where(f => ids.Contains(f.FRM_ID)).OrderBy(f => f.FRM_ID).ToList();
            Assert.Equal(new[] { "J58 First topic", "J58 Second topic" }, withData.Select(f => f.FormDatas.Single(d => d.FDT_Name == "Topic").FDT_Value));
            Assert.Equal(2, forms.GetList().Data.Count(f => ids.Contains(f.FRM_ID)));
            Assert.Equal(2, data.GetList(d => d.FDT_FormID == ids[1]).Data.Count);

            var first = forms.GetById(ids[0]).Data;
            first.FRM_Title = "J58 First answered";
            Assert.True((await forms.Update(first)).Success);
            // Delete reports true in Data, but the delete is soft: the status becomes 0 and the
            // form's data rows stay.
            Assert.True((await forms.Delete(ids[1])).Data);

            using (var db = new DashboardContext())
            {
                Assert.Equal(("J58 First answered", 1), db.FRM_FORM.Where(f => f.FRM_ID == ids[0]).Select(f => new ValueTuple<string, int>(f.FRM_Title, f.FRM_Status)).Single());
                Assert.Equal(0, db.FRM_FORM.Single(f => f.FRM_ID == ids[1]).FRM_Status);
                Assert.Equal(2, db.FDT_FORMDATA.Count(d => d.FDT_FormID == ids[1]));
            }
            var unknown = forms.GetById(987654);
            // An unknown id gives success false, with different texts in Message and ErrorCode.
            Assert.Equal((false, "Form bulunamadı", "İçerik bulunamadı."), (unknown.Success, unknown.Message, unknown.ErrorCode));
            Assert.Equal("Form bulunamadı", (await forms.Delete(987654)).Message);
        }

        [Fact]
        public async Task J59_SendMail_fills_the_template_and_sends_to_every_address_that_takes_it()
        {
            // The template goes into the MailTempPath folder that AppFixture sets. SendMail
            // replaces each dictionary key found in it with that key's value.
            Directory.CreateDirectory(Path.Combine(_app.Root, "mail"));
            File.WriteAllText(Path.Combine(_app.Root, "mail", "j59.html"), "<p>Merhaba {name}, kodunuz {code}.</p>");
            using var scope = _app.Scope();
            var settings = _app.Get<ISettingService>(scope);
            // These point SMTP at the StandIn port with SSL off. Each setting is added only when
            // no setting with that name exists yet.
            foreach (var (name, value) in new[] { ("smtpHost", "127.0.0.1"), ("smtpPort", _app.Store.SmtpPort.ToString()), ("smtpUsername", ""), ("smtpPassword", ""), ("smtpFrom", "cms@example.test"), ("smtpEnableSsl", "false") })
                if (settings.GetBySlug(name) == null)
                    Assert.True((await settings.Add(new Setting { SET_Name = name, SET_Value = value, SET_Status = 1 })).Success);
            var mail = _app.Get<IMailService>(scope);
            var replacements = new Dictionary<string, string> { ["{name}"] = "Ayşe", ["{code}"] = "4711" };

            // Blank and malformed addresses are skipped and surrounding spaces trimmed. SendMail
            // returns true here, where two addresses are valid, and false below, where none is.
            Assert.True(mail.SendMail(replacements, "j59.html", "J59 Code", new List<string> { " ", "not an address", " first@example.test ", "second@example.test" }));
            Assert.False(mail.SendMail(replacements, "j59.html", "J59 Nothing", new List<string> { "", "still not an address" }));

            var sent = _app.Store.ReceivedMail.Where(m => m.Headers["Subject"] == "J59 Code").ToList();
            // Each mail goes to a single address, so two valid addresses give two mails; sorting
            // keeps the check independent of send order.
            Assert.Equal(new[] { "first@example.test", "second@example.test" }, sent.Select(m => m.ToAddresses.Single().Address).OrderBy(a => a));
            Assert.Equal("cms@example.test", sent[0].FromAddress.Address);
            Assert.Contains("Merhaba Ayşe, kodunuz 4711.", sent[0].MessageParts[0].BodyData);
            Assert.DoesNotContain(_app.Store.ReceivedMail, m => m.Headers["Subject"] == "J59 Nothing");
        }
    }
}
