/*
 * Moves uploaded files referenced by content models to another server over HTTP, and stores files
 * arriving from another server. CollectFileLinks walks file, menu and component models to gather
 * links. UploadManyAsync can first ask the target which links it lacks through QueryMissingAsync,
 * then checks that each link resolves locally with FindLocalFile, and sends the files one at a
 * time with UploadAsync as multipart posts. SaveIncomingAsync turns a posted path back into a
 * relative path and writes it under every configured UploadPath root. All path handling goes
 * through ToRelativePath and the comma-separated UploadPath list in BaseConfig.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using static Entities.Dtos.PFile;
using static Entities.Dtos.PMenu;
using static Entities.Dtos.PPcom;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Utilities
{
    public static class PublishFileTransfer
    {
        public const string ModeDownload = "Download";
        public const string ModeUpload = "Upload";
        public const string UploadEndpoint = "/publish/syncfilecontent";
        public const string MissingFilesEndpoint = "/publish/missingfiles";
        public const string FormFileField = "file";
        public const string FormPathField = "path";

        public static bool IsUploadMode(BaseConfig config)
        {
            // A null config or null mode yields false. Surrounding whitespace and letter case are
            // ignored, so " upload " counts as upload mode.
            return string.Equals(config?.FilePublishMode?.Trim(), ModeUpload, StringComparison.OrdinalIgnoreCase);
        }

        public static string ToRelativePath(string link, BaseConfig config)
        {
            // link değeri: http://sunucu/uploads/abc.jpg veya /uploads/abc.jpg veya abc.jpg
            if (string.IsNullOrWhiteSpace(link))
                return string.Empty;

            var path = link;

            var prevServer = config?.PrevServer;
            if (!string.IsNullOrEmpty(prevServer) && path.Contains(prevServer!))
                path = path.Replace(prevServer!, "");

            var segments = path.Replace('\\', '/').TrimStart('/').Split('/');
            if (segments.FirstOrDefault() == "uploads")
                segments = segments.Skip(1).ToArray();

            return string.Join("/", segments);
        }
        private static string[] GetUploadRoots(BaseConfig config)
        {
            // A null config or null UploadPath gives an empty array, so callers that loop over the
            // roots then do nothing. Blank entries are dropped and the rest are trimmed.
            return (config?.UploadPath ?? string.Empty)
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }
        private static string ResolveSafePath(string root, string relativePath)
        {
            // Every file-system path built from a link goes through SafePathHelper.Combine.
            // FindLocalFile and GetMissingLinks treat an exception from it as no match, while
            // SaveIncomingAsync lets it propagate.
            return SafePathHelper.Combine(root, relativePath);
        }
        /// <summary>
        /// Link'in yerelde nerede olduğunu bulur; tüm UploadPath kökleri denenir.
        /// </summary>
        public static string? FindLocalFile(string link, BaseConfig config)
        {
            if (string.IsNullOrWhiteSpace(link))
                return null;

            var candidates = new List<string> { ToRelativePath(link, config) };

            var normalizedLink = link.Replace('\\', '/');
            var uploadsIndex = normalizedLink.IndexOf("uploads/", StringComparison.OrdinalIgnoreCase);
            if (uploadsIndex >= 0)
                candidates.Add(normalizedLink.Substring(uploadsIndex + "uploads/".Length));

            // This iterates over a snapshot because the loop appends to candidates. A candidate
            // with doubled single quotes also gets a variant with them collapsed, so "o''b.jpg" is
            // tried as "o'b.jpg" too.
            foreach (var c in candidates.ToList())
            {
                if (c.Contains("''"))
                    candidates.Add(c.Replace("''", "'"));
            }

            // Candidates are tried in order, and for each candidate every root in configured
            // order. The first existing file wins; empty and duplicate candidates are skipped.
            foreach (var candidate in candidates.Where(c => !string.IsNullOrEmpty(c)).Distinct())
            {
                foreach (var root in GetUploadRoots(config))
                {
                    string path;
                    try { path = ResolveSafePath(root, candidate); }
                    catch { continue; }

                    if (File.Exists(path))
                        return path;
                }
            }

            return null;
        }

        public static string GetServerBaseUrl(string serviceUrl)
        {
            if (string.IsNullOrEmpty(serviceUrl))
                return serviceUrl;

            var idx = serviceUrl.IndexOf("/publish/", StringComparison.OrdinalIgnoreCase);
            return idx > 0 ? serviceUrl.Substring(0, idx) : serviceUrl.TrimEnd('/');
        }

        public static List<string> CollectFileLinks(object model)
        {
            // A top-level PcomModel with status zero or below yields no links at all, including
            // none from its children. Collect does not apply this status check to nested
            // components.
            if (model is PcomModel pcom && pcom.status <= 0)
                return new List<string>();

            var links = new List<string>();
            Collect(model, links);
            // Blank links and duplicates are removed after the walk, keeping first-seen order.
            return links.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToList();
        }

        private static void Collect(object model, List<string> links)
        {
            // Recursion covers nested submenus, sub-components and any non-string sequence, and
            // objects of other types are ignored. FileModel links are added without the uploads
            // check that menu images and component values must pass.
            switch (model)
            {
                case FileModel file:
                    links.Add(file.link);
                    break;

                case MenuModel menu:
                    if (IsUploadsLink(menu.image))
                        links.Add(menu.image);
                    if (menu.submenus != null)
                        foreach (var sub in menu.submenus)
                            Collect(sub, links);
                    break;

                case PcomModel pcom:
                    if (IsFileComponent(pcom.componentModel) && IsUploadsLink(pcom.value))
                        links.Add(pcom.value);
                    if (pcom.subPcomModels != null)
                        foreach (var sub in pcom.subPcomModels)
                            Collect(sub, links);
                    break;

                // Excluding string stops a string, itself IEnumerable of char, from being walked
                // character by character.
                case IEnumerable enumerable when model is not string:
                    foreach (var item in enumerable)
                        Collect(item, links);
                    break;
            }
        }

        public static bool IsFileComponent(ComponentModel? component)
        {
            // Only typeId 8 or 10 qualifies, and a null component never does.
            return component != null && (component.typeId == 8 || component.typeId == 10);
        }

        public static bool IsUploadsLink(string? value)
        {
            return !string.IsNullOrEmpty(value) && value.Contains("uploads");
        }

        /// <summary>
        /// Bütün linkleri hedef sunucuya yükler.
        /// </summary>
        /// <param name="onlyMissing">true ise önce hedefte ne eksik sorulur, sadece onlar yüklenir.</param>
        public static async Task<(bool success, string? error)> UploadManyAsync(HttpClient client, string serverBaseUrl, IEnumerable<string> links, BaseConfig config, bool onlyMissing = false, ILogger? logger = null)
        {
            // requestedCount keeps the de-duplicated count for the final log, even after links are
            // later removed from linkList.
            var linkList = links.Where(l => !string.IsNullOrWhiteSpace(l)).Distinct().ToList();
            var requestedCount = linkList.Count;
            var sw = Stopwatch.StartNew();

            // In onlyMissing mode the target is asked first, and linkList is replaced by the list
            // it returns, so the target decides what gets uploaded. A failed query aborts the
            // whole batch before any upload.
            if (onlyMissing && linkList.Any())
            {
                var missingResult = await QueryMissingAsync(client, serverBaseUrl, linkList);
                if (!missingResult.ok)
                {
                    logger?.LogError("PublishFileTransfer: eksik dosya sorgusu başarısız. Hedef: {Target}, Hata: {Error}", serverBaseUrl, missingResult.error);
                    return (false, missingResult.error);
                }

                var skipped = linkList.Except(missingResult.missing ?? new List<string>()).ToList();
                if (skipped.Any())
                    logger?.LogInformation("PublishFileTransfer: {Count} dosya hedefte zaten var, yüklenmeyecek. Hedef: {Target}, Dosyalar: {Links}", skipped.Count, serverBaseUrl, skipped);

                linkList = missingResult.missing ?? new List<string>();
            }

            // Yerelde bulunamayan linkler hedefte sorgulanır; hedefte de yoksa hata döner.
            var notFoundLocally = linkList.Where(l => FindLocalFile(l, config) == null).ToList();
            // Links with no local file are tolerated only if the target already has them. In
            // onlyMissing mode these links came from the target's own missing list, so any of them
            // is an error without a second query. Otherwise the target is asked about just these
            // links. For example, with links a, b and c where b is absent locally but present
            // remotely, b is logged and dropped, and a and c are uploaded.
            if (notFoundLocally.Any())
            {
                var missingRemote = notFoundLocally;
                if (!onlyMissing)
                {
                    var missingResult = await QueryMissingAsync(client, serverBaseUrl, notFoundLocally);
                    if (!missingResult.ok)
                    {
                        logger?.LogError("PublishFileTransfer: eksik dosya sorgusu başarısız. Hedef: {Target}, Hata: {Error}", serverBaseUrl, missingResult.error);
                        return (false, missingResult.error);
                    }

                    missingRemote = missingResult.missing ?? new List<string>();
                }

                if (missingRemote.Any())
                {
                    var error = "Gönderilecek dosya yerelde ve hedefte bulunamadı: " + string.Join(", ", missingRemote);
                    logger?.LogError("PublishFileTransfer: {Error} Hedef: {Target}", error, serverBaseUrl);
                    return (false, error);
                }

                logger?.LogWarning("PublishFileTransfer: {Count} dosya yerelde yok ama hedefte mevcut, yükleme atlandı. Hedef: {Target}, Dosyalar: {Links}", notFoundLocally.Count, serverBaseUrl, notFoundLocally);
                linkList = linkList.Except(notFoundLocally).ToList();
            }

            // Uploads run one after another and stop at the first failure, whose error is
            // returned. Earlier uploads in the batch are not undone here.
            foreach (var link in linkList)
            {
                var result = await UploadAsync(client, serverBaseUrl, link, config, logger);
                if (!result.success)
                    return result;
            }

            // Uploaded reports linkList after skipped links were removed, so it can be lower than
            // Requested.
            logger?.LogInformation("PublishFileTransfer: tamamlandı. Hedef: {Target}, İstenen: {Requested}, Yüklenen: {Uploaded}, Süre: {ElapsedMs} ms", serverBaseUrl, requestedCount, linkList.Count, sw.ElapsedMilliseconds);
            return (true, null);
        }

        public static async Task<(bool ok, string? error, List<string>? missing)> QueryMissingAsync(HttpClient client, string serverBaseUrl, List<string> links)
        {
            // The links are posted as a JSON array. The reply must be JSON with status true, and
            // data holds the links the target lacks.
            var url = serverBaseUrl.TrimEnd('/') + PublishFileTransfer.MissingFilesEndpoint;

            try
            {
                var json = JsonConvert.SerializeObject(links);
                using var content = new StringContent(json, Encoding.UTF8, "application/json");

                using var response = await client.PostAsync(url, content);
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                    return (false, $"Eksik dosya sorgusu başarısız ({(int)response.StatusCode}): {url} {body}", null);

                var res = JsonConvert.DeserializeAnonymousType(body, new { status = false, error = "", data = new List<string>() });
                if (res == null || !res.status)
                    return (false, "Eksik dosya sorgusu başarısız: " + (res?.error ?? body), null);

                // A null data value counts as an empty list, meaning the target lacks nothing.
                return (true, null, res.data ?? new List<string>());
            }
            catch (Exception ex)
            {
                // Network errors and malformed JSON become a failed tuple instead of propagating.
                return (false, "Eksik dosya sorgusu başarısız: " + url + " " + ex.Message, null);
            }
        }

        /// <summary>
        /// Linklerden ilk UploadPath kökünde bulunmayanları döner.
        /// </summary>
        public static List<string> GetMissingLinks(IEnumerable<string> links, BaseConfig config)
        {
            // Unlike FindLocalFile, only the first root and only the ToRelativePath form are
            // checked. With no roots configured, every link is reported missing.
            var uploadRoot = GetUploadRoots(config).FirstOrDefault();
            var missing = new List<string>();

            foreach (var link in (links ?? Enumerable.Empty<string>()).Where(l => !string.IsNullOrWhiteSpace(l)).Distinct())
            {
                var exists = false;
                // Any path or file error is treated as the file not existing, so that link is
                // reported missing.
                try
                {
                    var relative = ToRelativePath(link, config);
                    exists = uploadRoot != null && !string.IsNullOrEmpty(relative)
                        && File.Exists(ResolveSafePath(uploadRoot, relative));
                }
                catch { exists = false; }

                if (!exists)
                    missing.Add(link);
            }

            return missing;
        }

        public static async Task<(bool success, string? error)> UploadAsync(HttpClient client, string serverBaseUrl, string link, BaseConfig config, ILogger? logger = null)
        {
            // A blank link counts as success with nothing sent.
            if (string.IsNullOrWhiteSpace(link))
                return (true, null);

            var filePath = FindLocalFile(link, config);
            if (filePath == null)
            {
                logger?.LogError("PublishFileTransfer: gönderilecek dosya yerelde bulunamadı. Link: {Link}", link);
                return (false, "Gönderilecek dosya yerelde bulunamadı: " + link);
            }

            var url = serverBaseUrl.TrimEnd('/') + PublishFileTransfer.UploadEndpoint;
            var sw = Stopwatch.StartNew();
            long size = 0;

            try
            {
                await using var stream = File.OpenRead(filePath);
                // size is set before the request so every later log entry can report it. It stays
                // 0 if opening the file throws.
                size = stream.Length;

                using var form = new MultipartFormDataContent();
                using var fileContent = new StreamContent(stream);
                fileContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

                // The part carries the local file name, while the original link, not the local
                // path, goes in the path field.
                form.Add(fileContent, FormFileField, Path.GetFileName(filePath));
                form.Add(new StringContent(link), FormPathField);

                using var response = await client.PostAsync(url, form);
                var body = await response.Content.ReadAsStringAsync();

                if (!response.IsSuccessStatusCode)
                {
                    var error = $"Dosya yüklenemedi ({(int)response.StatusCode}): {url} {body}";
                    logger?.LogError("PublishFileTransfer: {Error} Link: {Link}, Boyut: {Size} byte", error, link, size);
                    return (false, error);
                }

                // A 2xx response still fails unless its JSON body has status true. When the body
                // cannot be read into that shape as a non-null result, the raw body becomes the
                // error text.
                var result = JsonConvert.DeserializeAnonymousType(body, new { status = false, error = "" });

                if (result == null || !result.status)
                {
                    var error = "Dosya yüklenemedi: " + (result?.error ?? body);
                    logger?.LogError("PublishFileTransfer: {Error} Hedef: {Url}, Link: {Link}, Boyut: {Size} byte", error, url, link, size);
                    return (false, error);
                }

                logger?.LogInformation("PublishFileTransfer: dosya yüklendi. Hedef: {Url}, Link: {Link}, Boyut: {Size} byte, Süre: {ElapsedMs} ms", url, link, size, sw.ElapsedMilliseconds);
                return (true, null);
            }
            catch (Exception ex)
            {
                logger?.LogError(ex, "PublishFileTransfer: dosya yüklenemedi. Hedef: {Url}, Link: {Link}, Boyut: {Size} byte", url, link, size);
                return (false, "Dosya yüklenemedi: " + url + " " + ex.Message);
            }
        }

        /// <summary>
        /// Gelen dosyayı yerel uploads klasörüne (UploadPath kökleri) yazar.
        /// </summary>
        public static async Task<string> SaveIncomingAsync(Stream content, string relativePathOrLink, BaseConfig config)
        {
            var relative = ToRelativePath(relativePathOrLink, config);
            // A trailing slash would mean a directory, so it is rejected along with empty paths.
            // For example, "uploads/" reduces to "" and fails.
            if (string.IsNullOrEmpty(relative) || relative.EndsWith("/"))
                throw new InvalidOperationException("Dosya yolu boş olamaz.");

            // Engellenen dosya türlerinin yazılmasını reddet.
            if (SafePathHelper.IsBlockedServerFile(relative))
                throw new InvalidOperationException("Bu dosya türü kabul edilmiyor: " + Path.GetFileName(relative));

            var uploadPaths = GetUploadRoots(config);
            if (uploadPaths.Length == 0)
                throw new InvalidOperationException("BaseConfig:UploadPath tanımlı değil.");

            // UploadPath'te virgülle ayrılmış birden fazla kök olabilir.
            var targets = uploadPaths.Select(root => ResolveSafePath(root, relative)).ToList();

            // All targets are resolved at the Select above, before anything is written. A path
            // rejected for any root therefore stops the save with no file written. The incoming
            // stream is written only to the first root.
            var first = targets[0];
            Directory.CreateDirectory(Path.GetDirectoryName(first)!);

            // Önce geçici dosyaya yaz, sonra taşı (yarım yazılmış dosya kalmasın)
            var temp = first + ".uploading";
            // The stream is copied to a ".uploading" sibling and then moved over the final name
            // with overwrite. This way the final name never holds a partially written file.
            await using (var fs = File.Create(temp))
                await content.CopyToAsync(fs);
            File.Move(temp, first, true);

            // Diğer köklere de kopyala
            foreach (var extra in targets.Skip(1))
            {
                // Extra roots receive a copy of the finished first file, overwriting existing
                // files, so the stream is read only once.
                Directory.CreateDirectory(Path.GetDirectoryName(extra)!);
                File.Copy(first, extra, true);
            }

            // For example, "a/b.jpg" is returned as "uploads/a/b.jpg", which ToRelativePath maps
            // back to "a/b.jpg".
            return "uploads/" + relative;
        }
    }
}
