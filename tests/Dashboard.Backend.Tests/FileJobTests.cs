/*
 * Runs the file and folder managers against the shared database and the fixture's upload
 * directory, then checks both the stored rows and the files on disk. Each test makes its own
 * folders through NewFolder and fills them through UploadInto, so a folder must exist before
 * anything is uploaded into it. Results are read back with a fresh DashboardContext, which sees
 * exactly what each manager call committed. Upload and Png build in-memory form files, and Prop
 * reads named properties from result data typed as object. The `User` id is stamped on every call
 * and used to filter the audit log.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.File;
using Dashboard.Backend.BLL.DTO.Request.FileType;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using File = System.IO.File;
using FileRow = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.Tests
{
    /// <summary>J31–J39: files and folders under BaseConfig:UploadPath (the fixture's Root/uploads).</summary>
    [Collection("app")]
    public class FileJobTests
    {
        /// <summary>
        /// Every manager call here passes this id, and log queries filter on `LOG_UserID ==
        /// User.ToString()` so that log rows written by other classes sharing the database are not
        /// counted.
        /// </summary>
        private const int User = 9108;
        private readonly AppFixture _app;
        public FileJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// Folders made by NewFolder get a directory named by their id directly under this path,
        /// even when they have a parent; J37 and J39 check these directories.
        /// </summary>
        private string Uploads => Path.Combine(_app.Root, "uploads");

        /// <summary>
        /// The upload stream spans the whole byte array from offset 0 under the form field "file".
        /// Headers must be assigned before ContentType, because FormFile stores the content type in
        /// Headers, which is otherwise null.
        /// </summary>
        internal static IFormFile Upload(string name, byte[] bytes, string contentType)
            => new FormFile(new MemoryStream(bytes), 0, bytes.Length, "file", name) { Headers = new HeaderDictionary(), ContentType = contentType };

        /// <summary>
        /// Renders a blank width×height RGBA image as PNG bytes. J33 compares stored sizes to these
        /// bytes' length and expects the decoded width and height back, for example 5 and 3.
        /// </summary>
        internal static byte[] Png(int width, int height)
        {
            using var image = new Image<Rgba32>(width, height);
            using var stream = new MemoryStream();
            image.SaveAsPng(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// Manager results carry data typed as object, so properties are read by reflection.
        /// GetProperty is case-sensitive, which is why the calls use "folderlist" for List but
        /// "folderList" for Search. A missing name throws NullReferenceException and a wrong T
        /// throws InvalidCastException.
        /// </summary>
        internal static T Prop<T>(object data, string name) => (T)data.GetType().GetProperty(name)!.GetValue(data);

        /// <summary>
        /// UTF-8 bytes of the text; "twelve bytes" encodes to 12 bytes, the FileSize J33 expects.
        /// </summary>
        private static byte[] Text(string text) => System.Text.Encoding.UTF8.GetBytes(text);

        /// <summary>
        /// Creates a folder through the manager and looks up its id by name in a separate context.
        /// Single throws if the name already exists in the table, so every caller passes a name of
        /// its own. A null parent becomes a null ParentID string, which makes a root folder.
        /// </summary>
        private int NewFolder(string name, int? parent = null)
        {
            using var scope = _app.Scope();
            var result = _app.Get<IFileTypeManager>(scope).CreateFolder(new FileTypeDto { Name = name, ParentID = parent?.ToString() }, User, AppFixture.Request());
            Assert.True(result.success, result.message);
            using var db = new DashboardContext();
            return db.FLT_FILETYPE.Single(f => f.FLT_Name == name).FLT_ID;
        }

        /// <summary>
        /// Uploads one file into an existing folder, asserts success and returns result.data as the
        /// stored link, which is relative to the fixture root, e.g. "uploads/12/j31-report.pdf".
        /// saveName keeps the given name. saveName false with numberName gives a numeric name, and
        /// saveName false alone gives a 32-character hex name, as J31 checks.
        /// </summary>
        private async Task<string> UploadInto(int folder, string name, byte[] bytes, string contentType, bool saveName = true, bool numberName = false)
        {
            using var scope = _app.Scope();
            var result = await _app.Get<IFileManager>(scope).UploadFile(User, new FileViewModel { folderID = folder, postedFile = Upload(name, bytes, contentType), saveName = saveName, numberName = numberName }, AppFixture.Request());
            Assert.True(result.success, result.message);
            return (string)result.data;
        }

        [Fact]
        public void J37_CreateFolder_stores_the_row_and_makes_its_directory_and_refuses_an_empty_name()
        {
            // The parent is created first so that its id can be passed as the child's ParentID.
            var parent = NewFolder("j37-parent");
            var child = NewFolder("j37-child", parent);

            using var db = new DashboardContext();
            // A root folder stores a null parent, not 0.
            Assert.Null(db.FLT_FILETYPE.Single(f => f.FLT_ID == parent).FLT_ParentID);
            Assert.Equal(parent, db.FLT_FILETYPE.Single(f => f.FLT_ID == child).FLT_ParentID);
            Assert.True(Directory.Exists(Path.Combine(Uploads, parent.ToString())));
            // The child's directory sits directly under uploads by its own id, not inside the
            // parent's directory.
            Assert.True(Directory.Exists(Path.Combine(Uploads, child.ToString())));
            // Each CreateFolder call writes one log row of type 9 whose new value contains the
            // name, so two calls give exactly 2.
            Assert.Equal(2, db.LOG_LOG.Count(l => l.LOG_UserID == User.ToString() && l.LOG_Type == 9 && l.LOG_NewValue.Contains("j37-")));

            using var scope = _app.Scope();
            // A name of only whitespace is refused, so the check applies to trimmed or
            // whitespace-only names and not just empty ones.
            var empty = _app.Get<IFileTypeManager>(scope).CreateFolder(new FileTypeDto { Name = " " }, User, AppFixture.Request());
            Assert.False(empty.success);
            Assert.Equal("Klasör adı boş olamaz.", empty.message);
        }

        [Fact]
        public async Task J31_UploadFile_names_by_each_rule_and_refuses_a_wrong_type_a_duplicate_and_an_unknown_folder()
        {
            var folder = NewFolder("j31-folder");
            var given = await UploadInto(folder, "j31-report.pdf", Text("%PDF-1.4 a"), "application/pdf");
            // Numbered names are matched as "1" followed by at least three digits; the doubled
            // braces in the interpolated pattern produce the regex quantifier {3,}.
            var numbered = await UploadInto(folder, "scan.pdf", Text("%PDF-1.4 b"), "application/pdf", saveName: false, numberName: true);
            var guid = await UploadInto(folder, "photo.png", Png(2, 2), "image/png", saveName: false);

            Assert.Equal($"uploads/{folder}/j31-report.pdf", given);
            Assert.Matches($"^uploads/{folder}/1[0-9]{{3,}}\\.pdf$", numbered);
            Assert.Matches($"^uploads/{folder}/[0-9a-f]{{32}}\\.png$", guid);
            using (var db = new DashboardContext())
            {
                var rows = db.FL_FILE.Where(f => f.FL_TypeID == folder).ToList();
                // Ordering by FL_ID reproduces upload order, so each link lines up with the call
                // that made it.
                Assert.Equal(new[] { given, numbered, guid }, rows.OrderBy(f => f.FL_ID).Select(f => f.FL_Link));
                // FL_Link is joined to _app.Root and not to Uploads, because the link already
                // begins with "uploads/".
                Assert.All(rows, f => Assert.True(File.Exists(Path.Combine(_app.Root, f.FL_Link)), f.FL_Link));
                // Every accepted upload is stored with FL_Status 1.
                Assert.All(rows, f => Assert.Equal(1, f.FL_Status));
            }

            // A folder with FLT_UseSlugPath is written under the slugs of its names.
            var slugParent = NewFolder("J31 Slug Parent");
            // Only the child carries UseSlugPath, yet the expected path below also uses the
            // parent's slug: "J31 Slug Parent" becomes "j31-slug-parent", lower-cased with spaces
            // turned into hyphens.
            using (var scope = _app.Scope())
                _app.Get<IFileTypeManager>(scope).CreateFolder(new FileTypeDto { Name = "J31 Slug Child", ParentID = slugParent.ToString(), UseSlugPath = true }, User, AppFixture.Request());
            int slugChild;
            // The id is looked up by name because this CreateFolder call goes directly through the
            // manager rather than through NewFolder.
            using (var db = new DashboardContext()) slugChild = db.FLT_FILETYPE.Single(f => f.FLT_Name == "J31 Slug Child").FLT_ID;
            var slugged = await UploadInto(slugChild, "j31-slug.txt", Text("s"), "text/plain");
            // The file goes under the chain of slugs instead of under folder ids.
            Assert.Equal("uploads/j31-slug-parent/j31-slug-child/j31-slug.txt", slugged);
            Assert.True(File.Exists(Path.Combine(_app.Root, slugged)));

            using var scope2 = _app.Scope();
            var files = _app.Get<IFileManager>(scope2);
            // Asserts that an upload fails and returns its message. saveName is true, so the given
            // file name is the one checked for duplicates and type.
            async Task<string> Refused(int folderId, IFormFile file)
            {
                var r = await files.UploadFile(User, new FileViewModel { folderID = folderId, postedFile = file, saveName = true }, AppFixture.Request());
                Assert.False(r.success);
                return r.message;
            }
            // An .exe name is refused.
            Assert.Equal("Dosya yüklenemedi", await Refused(folder, Upload("j31-tool.exe", Text("MZ"), "application/octet-stream")));
            // A .png name whose content type and bytes are not an image is refused with the same
            // message.
            Assert.Equal("Dosya yüklenemedi", await Refused(folder, Upload("j31-fake.png", Text("x"), "application/x-msdownload")));
            // A real PNG is still refused when the name field says "j31-tool.exe", so the name
            // property takes part in the type check alongside the posted file's name.
            Assert.Equal("Dosya yüklenemedi", (await files.UploadFile(User, new FileViewModel { folderID = folder, postedFile = Upload("j31-ok.png", Png(2, 2), "image/png"), saveName = true, name = "j31-tool.exe" }, AppFixture.Request())).message);
            // The same name in the same folder is refused, even though the content differs from
            // the stored file.
            Assert.Equal("Bu isimde bir dosya bu klasörde zaten mevcut.", await Refused(folder, Upload("j31-report.pdf", Text("%PDF"), "application/pdf")));
            // An id with no folder row gives its own message, distinct from the type refusals.
            Assert.Equal("Yüklemek istenen klasör bulunamadı", await Refused(987654, Upload("j31-x.pdf", Text("%PDF"), "application/pdf")));
            // A null posted file is refused before any folder or name checks are needed.
            Assert.Equal("Dosya seçilmedi", await Refused(folder, null));
            using (var db = new DashboardContext())
                Assert.Equal(3, db.FL_FILE.Count(f => f.FL_TypeID == folder));
        }

        [Fact]
        public async Task J32_SoftUpload_files_a_page_a_menu_and_a_component_under_their_root_and_child_folders()
        {
            // The page, menu and component rows are inserted directly so that SoftUpload has
            // records to resolve by dataID.
            int page, menu, component;
            using (var db = new DashboardContext())
            {
                var p = new Page { PAG_Title = "J32 Page", PAG_Slug = "j32-page", PAG_CreateDate = DateTime.Now, PAG_Status = 1 };
                var m = new Menu { MNU_Title = "J32 Menu", MNU_Status = 1 };
                var c = new Component { COM_Name = "J32 Component", COM_CreateDate = DateTime.Now, COM_Status = 1 };
                db.AddRange(p, m, c);
                db.SaveChanges();
                (page, menu, component) = (p.PAG_ID, m.MNU_ID, c.COM_ID);
            }

            // The start seeds the three roots, so folders made before the first SoftUpload take none of their ids.
            using (var db = new DashboardContext())
                Assert.Equal(new[] { "Sayfa Dosyaları", "Menu Dosyaları", "Bileşen Dosyaları" }, db.FLT_FILETYPE.Where(f => f.FLT_ID <= 3 && f.FLT_ParentID == null).OrderBy(f => f.FLT_ID).Select(f => f.FLT_Name));

            // SoftUpload takes a dataType and dataID instead of a folder id and finds or creates
            // the folder for that record itself.
            using var scope = _app.Scope();
            var files = _app.Get<IFileManager>(scope);
            // Every soft upload sends the same 4×3 PNG under a name chosen per call.
            async Task<BLL.DTO.Response.GenericResponse<object>> Soft(string type, int id, string name)
                => await files.SoftUpload(User, new FileViewModel { dataType = type, dataID = id, postedFile = Upload(name, Png(4, 3), "image/png"), saveName = true }, AppFixture.Request());

            // Each tuple gives the dataType, the record id, the seeded root folder id (1, 2 or 3)
            // that should receive the child folder, and the record title that the child folder
            // should be named after.
            foreach (var (type, id, root, title) in new[] { ("page", page, 1, "J32 Page"), ("menu", menu, 2, "J32 Menu"), ("component", component, 3, "J32 Component") })
            {
                var first = await Soft(type, id, $"j32-{type}-a.png");
                var second = await Soft(type, id, $"j32-{type}-b.png");
                Assert.True(first.success && second.success, first.message + second.message);
                using var db = new DashboardContext();
                // Single proves the second upload reused the child folder created by the first
                // one, matched by parent root and FLT_DataID.
                var child = db.FLT_FILETYPE.Single(f => f.FLT_ParentID == root && f.FLT_DataID == id);
                Assert.Equal(title, child.FLT_Name);
                // Soft-upload links nest the child id under the root id,
                // uploads/{root}/{child}/name, unlike NewFolder folders, which sit flat under
                // uploads.
                Assert.Equal($"uploads/{root}/{child.FLT_ID}/j32-{type}-a.png", first.data);
                Assert.Equal(2, db.FL_FILE.Count(f => f.FL_TypeID == child.FLT_ID));
                Assert.True(File.Exists(Path.Combine(_app.Root, (string)second.data)));
                // A repeated name is refused inside the child folder just as in a plain folder.
                Assert.Equal("Bu isimde bir dosya bu klasörde zaten mevcut.", (await Soft(type, id, $"j32-{type}-a.png")).message);
            }

            // Each dataType reports an unknown record id with its own message.
            var unknownPage = await Soft("page", 987654, "j32-none.png");
            Assert.False(unknownPage.success);
            Assert.Equal("Sayfa Bulunamadı", unknownPage.message);
            Assert.Equal("Menu bulunmadı", (await Soft("menu", 987654, "j32-none.png")).message);
            Assert.Equal("Bileşen bulunamadı", (await Soft("component", 987654, "j32-none.png")).message);
            // An unrecognized dataType returns the same message J31 gets for a null file, even
            // though a file is sent.
            Assert.Equal("Dosya seçilmedi", (await Soft("video", page, "j32-none.png")).message);
        }

        [Fact]
        public async Task J33_List_ListForPage_and_Search_give_folders_files_sizes_and_image_sizes()
        {
            var folder = NewFolder("j33-folder");
            var sub = NewFolder("j33-sub", folder);
            // These bytes are used for every image here, so stored sizes can be compared with
            // png.Length.
            var png = Png(5, 3);
            await UploadInto(folder, "j33-image.png", png, "image/png");
            await UploadInto(folder, "j33-notes.txt", Text("twelve bytes"), "text/plain");

            using var scope = _app.Scope();
            var files = _app.Get<IFileManager>(scope);
            // List returns the folder's direct subfolders and its files together.
            var list = files.List(User, folder);
            Assert.True(list.success);
            Assert.Equal(new[] { sub }, Prop<List<FileType>>(list.data, "folderlist").Select(f => f.FLT_ID));
            var listed = Prop<List<FileRow>>(list.data, "filelist").OrderBy(f => f.FL_ID).ToList();
            Assert.Equal(new[] { "j33-image.png", "j33-notes.txt" }, listed.Select(f => f.FL_Slug));
            // Image rows carry the byte size plus the decoded width and height, with isImage true.
            Assert.Equal((png.Length, 5, 3, true), (listed[0].FileSize, listed[0].width, listed[0].height, listed[0].isImage));
            // A text file reports its 12-byte size and isImage false.
            Assert.Equal((12L, false), (listed[1].FileSize, listed[1].isImage));
            var unknown = files.List(User, 987654);
            // An unknown folder still reports success, with a message instead of lists.
            Assert.Equal((true, "Klasör veya dosya bulunamadı"), (unknown.success, unknown.message));

            int page;
            using (var db = new DashboardContext())
            {
                var p = new Page { PAG_Title = "J33 Page", PAG_Slug = "j33-page", PAG_CreateDate = DateTime.Now, PAG_Status = 1 };
                db.Add(p);
                db.SaveChanges();
                page = p.PAG_ID;
            }
            foreach (var name in new[] { "j33-page-a.png", "j33-page-b.png" })
                Assert.True((await files.SoftUpload(User, new FileViewModel { dataType = "page", dataID = page, postedFile = Upload(name, png, "image/png"), saveName = true }, AppFixture.Request())).success);
            // ListForPage finds the page's files through the child folder created by SoftUpload,
            // so both files are listed with their sizes.
            var forPage = files.ListForPage(User, page);
            Assert.True(forPage.success, forPage.message);
            Assert.All(Prop<List<FileRow>>(forPage.data, "fileList"), f => Assert.Equal(png.Length, f.FileSize));
            Assert.Equal(2, Prop<List<FileRow>>(forPage.data, "fileList").Count);
            var noPage = files.ListForPage(User, 987654);
            // Unlike List, an unknown page here reports failure.
            Assert.Equal((false, "Klasör bulunamadı"), (noPage.success, noPage.message));

            var search = files.Search(User, "j33-");
            // Search matches "j33-" in folder names and file names. That gives j33-folder and
            // j33-sub, and 4 files: j33-image.png, j33-notes.txt, j33-page-a.png and
            // j33-page-b.png. The page's child folder, "J33 Page", does not match.
            Assert.Equal(new[] { folder, sub }, Prop<List<FileType>>(search.data, "folderList").Select(f => f.FLT_ID).OrderBy(i => i));
            Assert.Equal(4, Prop<List<FileRow>>(search.data, "fileList").Count);
            // With no matching file, the file list is null rather than empty.
            Assert.Null(Prop<List<FileRow>>(files.Search(User, "j33-nothing").data, "fileList"));
        }

        [Fact]
        public async Task J34_Rename_changes_only_the_name_and_refuses_an_unknown_id()
        {
            var folder = NewFolder("j34-folder");
            var links = new[] { await UploadInto(folder, "j34-a.txt", Text("a"), "text/plain"), await UploadInto(folder, "j34-b.txt", Text("b"), "text/plain") };
            using var scope = _app.Scope();
            var files = _app.Get<IFileManager>(scope);
            // Re-reads the folder's rows through a fresh context each time, so it sees what the
            // manager committed.
            List<FileRow> Rows() { using var db = new DashboardContext(); return db.FL_FILE.Where(f => f.FL_TypeID == folder).OrderBy(f => f.FL_ID).ToList(); }
            // Pairs each row with its position to get the names "Renamed 0" and "Renamed 1" in
            // FL_ID order.
            foreach (var (row, i) in Rows().Select((r, i) => (r, i)))
                Assert.Equal("Dosya ismi güncellendi", files.Rename(User, new FileRenameInput { id = row.FL_ID, name = $"Renamed {i}" }, AppFixture.Request()).message);

            Assert.Equal(new[] { "Renamed 0", "Renamed 1" }, Rows().Select(f => f.FL_Name));
            using (var db = new DashboardContext())
                Assert.Contains(db.LOG_LOG.Where(l => l.LOG_UserID == User.ToString() && l.LOG_Type == 8).ToList(), l => (string)Newtonsoft.Json.Linq.JObject.Parse(l.LOG_OldValue)["FL_Name"] == "j34-a.txt" && l.LOG_NewValue.Contains("Renamed 0"));
            // The links are unchanged, so a rename touches only FL_Name and neither the link nor
            // the file on disk.
            Assert.Equal(links, Rows().Select(f => f.FL_Link));
            Assert.Equal("Dosya bulunamadı", files.Rename(User, new FileRenameInput { id = 987654, name = "x" }, AppFixture.Request()).message);
        }

        [Fact]
        public async Task J35_Reorder_and_SetOrder_renumber_the_folder_and_refuse_an_unknown_direction()
        {
            var folder = NewFolder("j35-folder");
            foreach (var name in new[] { "j35-a.txt", "j35-b.txt", "j35-c.txt" })
                await UploadInto(folder, name, Text(name), "text/plain");
            using var scope = _app.Scope();
            var files = _app.Get<IFileManager>(scope);
            int[] ids;
            using (var db = new DashboardContext()) ids = db.FL_FILE.Where(f => f.FL_TypeID == folder).OrderBy(f => f.FL_ID).Select(f => f.FL_ID).ToArray();
            // Lists the folder by FL_Order, keeping the fifth character of each slug:
            // "j35-b.txt".Substring(4, 1) is "b".
            string Order() { using var db = new DashboardContext(); return string.Join(",", db.FL_FILE.Where(f => f.FL_TypeID == folder).OrderBy(f => f.FL_Order).Select(f => f.FL_Slug.Substring(4, 1))); }

            // Moving c up swaps it with its neighbour: a,b,c becomes a,c,b.
            Assert.Equal("Sıra güncellendi", files.Reorder(User, ids[2], "up", AppFixture.Request()).message);
            Assert.Equal("a,c,b", Order());
            // Moving a down: a,c,b becomes c,a,b.
            Assert.Equal("Sıra güncellendi", files.Reorder(User, ids[0], "down", AppFixture.Request()).message);
            Assert.Equal("c,a,b", Order());
            // SetOrder puts b at position 1 and shifts the rest down: c,a,b becomes b,c,a.
            Assert.Equal("Sıra güncellendi", files.SetOrder(User, ids[1], 1, AppFixture.Request()).message);
            Assert.Equal("b,c,a", Order());

            // b is already first, so "up" succeeds without a change and reports a different
            // message.
            var noMove = files.Reorder(User, ids[1], "up", AppFixture.Request());
            Assert.Equal((true, "Sıra değişmedi"), (noMove.success, noMove.message));
            // Only recognized directions are accepted; "left" fails.
            var sideways = files.Reorder(User, ids[1], "left", AppFixture.Request());
            Assert.Equal((false, "Geçersiz yön"), (sideways.success, sideways.message));
            Assert.Equal("Dosya bulunamadı", files.SetOrder(User, 987654, 1, AppFixture.Request()).message);
            // None of the refused calls changed the order.
            Assert.Equal("b,c,a", Order());
        }

        [Fact]
        public async Task J36_Delete_removes_the_row_and_the_file_on_disk_and_refuses_an_unknown_id()
        {
            var folder = NewFolder("j36-folder");
            var keep = await UploadInto(folder, "j36-keep.txt", Text("k"), "text/plain");
            var gone = await UploadInto(folder, "j36-gone.txt", Text("g"), "text/plain");
            int id;
            // The row id is found through the link that UploadInto returned.
            using (var db = new DashboardContext()) id = db.FL_FILE.Single(f => f.FL_Link == gone).FL_ID;

            using var scope = _app.Scope();
            var files = _app.Get<IFileManager>(scope);
            Assert.Equal("Dosya silindi", files.Delete(User, new FileDeleteInput { id = id }, AppFixture.Request()).message);

            // Only the deleted row's file is removed, and its sibling stays on disk.
            Assert.False(File.Exists(Path.Combine(_app.Root, gone)));
            Assert.True(File.Exists(Path.Combine(_app.Root, keep)));
            using (var db = new DashboardContext())
            {
                Assert.Equal(new[] { keep }, db.FL_FILE.Where(f => f.FL_TypeID == folder).Select(f => f.FL_Link));
                // Deletions log type 8, like renames, with the removed row in the old value.
                Assert.Contains(db.LOG_LOG.Where(l => l.LOG_UserID == User.ToString() && l.LOG_Type == 8).ToList(), l => l.LOG_OldValue.Contains("j36-gone.txt"));
            }
            // The same id cannot be deleted twice, because the row is already gone.
            var unknown = files.Delete(User, new FileDeleteInput { id = id }, AppFixture.Request());
            Assert.Equal((false, "Dosya bulunamadı"), (unknown.success, unknown.message));

            // A file in a slug-path folder is not under its folder id on disk.
            _app.Get<IFileTypeManager>(scope).CreateFolder(new FileTypeDto { Name = "J36 Slug", UseSlugPath = true }, User, AppFixture.Request());
            int slugFolder;
            using (var db = new DashboardContext()) slugFolder = db.FLT_FILETYPE.Single(f => f.FLT_Name == "J36 Slug").FLT_ID;
            // This folder is a root with UseSlugPath, so its files are stored under a slug path
            // instead of the folder id.
            var slugged = await UploadInto(slugFolder, "j36-slug.txt", Text("s"), "text/plain");
            using (var db = new DashboardContext()) id = db.FL_FILE.Single(f => f.FL_Link == slugged).FL_ID;
            Assert.Equal("Dosya silindi", files.Delete(User, new FileDeleteInput { id = id }, AppFixture.Request()).message);
            // The delete removes the file at its slug path, so the path must come from the stored
            // link rather than being rebuilt from the folder id.
            Assert.False(File.Exists(Path.Combine(_app.Root, slugged)));
        }

        [Fact]
        public void J38_EditFolder_changes_the_name_and_slug_flag_and_refuses_an_unknown_id()
        {
            var first = NewFolder("j38-first");
            var second = NewFolder("j38-second");
            using var scope = _app.Scope();
            var folders = _app.Get<IFileTypeManager>(scope);
            // A single edit changes both the name and the slug flag.
            Assert.True(folders.EditFolder(new FileTypeDto { Id = first, Name = "j38-first-renamed", UseSlugPath = true }, User, AppFixture.Request()).success);
            Assert.True(folders.EditFolder(new FileTypeDto { Id = second, Name = " " }, User, AppFixture.Request()).success);

            using (var db = new DashboardContext())
            {
                // The name and nullable flag are projected in one query and compared as a tuple.
                Assert.Equal(("j38-first-renamed", (bool?)true), db.FLT_FILETYPE.Where(f => f.FLT_ID == first).Select(f => new ValueTuple<string, bool?>(f.FLT_Name, f.FLT_UseSlugPath)).Single());
                Assert.Equal("j38-second", db.FLT_FILETYPE.Single(f => f.FLT_ID == second).FLT_Name);
                // Folder edits log type 10 rows whose old value holds the previous name as a
                // quoted JSON string.
                Assert.Contains(db.LOG_LOG.Where(l => l.LOG_UserID == User.ToString() && l.LOG_Type == 10).ToList(), l => l.LOG_OldValue.Contains("\"j38-first\""));
            }
            var unknown = folders.EditFolder(new FileTypeDto { Id = 987654, Name = "x" }, User, AppFixture.Request());
            // An unknown id is refused.
            Assert.Equal((false, "Dosya türü bulunamadı."), (unknown.success, unknown.message));
        }

        [Fact]
        public async Task J39_DeleteFolder_removes_an_empty_folder_and_refuses_one_with_content_or_a_bad_id()
        {
            var empty = NewFolder("j39-empty");
            var withFile = NewFolder("j39-with-file");
            var withSub = NewFolder("j39-with-sub");
            // The subfolder is what makes withSub non-empty; withFile is filled by the upload
            // below.
            NewFolder("j39-sub", withSub);
            await UploadInto(withFile, "j39.txt", Text("x"), "text/plain");

            using var scope = _app.Scope();
            var folders = _app.Get<IFileTypeManager>(scope);
            // DeleteFolder takes the id as a string, so non-numeric input can reach its parse
            // check.
            string Delete(string id) => folders.DeleteFolder(id, User, AppFixture.Request()).message;
            Assert.Equal("Dosya türü başarıyla silindi.", Delete(empty.ToString()));
            // Deleting an empty folder also removes its directory.
            Assert.False(Directory.Exists(Path.Combine(Uploads, empty.ToString())));
            // A folder holding files and a folder holding subfolders are refused with different
            // messages.
            Assert.Equal("Bu klasör boş değil, silmek için öncelikle içeriği silinmelidir.", Delete(withFile.ToString()));
            Assert.Equal("Bu klasör boş değil, silmek için öncelikle alt klasörler silinmelidir.", Delete(withSub.ToString()));
            // A non-numeric id is refused before any lookup.
            Assert.Equal("Id geçerli bir sayı olmalıdır.", Delete("abc"));
            // Deleting the same id again finds no folder.
            Assert.Equal("Klasör bulunamadı", Delete(empty.ToString()));

            using var db = new DashboardContext();
            // Of the three folders, only the empty one is gone.
            Assert.Equal(new[] { withFile, withSub }, db.FLT_FILETYPE.Where(f => f.FLT_ID == empty || f.FLT_ID == withFile || f.FLT_ID == withSub).Select(f => f.FLT_ID).OrderBy(i => i));
            // The refused folder keeps its directory.
            Assert.True(Directory.Exists(Path.Combine(Uploads, withSub.ToString())));
        }
    }
}
