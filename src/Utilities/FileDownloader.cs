/*
 * Makes sure a file referenced by a publish is present under the local upload folder and returns
 * its path relative to the site. The name is reduced to a path relative to the upload folder and
 * checked against blocked file types. If the file is missing locally, it is fetched from the
 * previous server, through a proxy when one is set. A file that already exists is not fetched
 * again.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Utilities
{
    public class FileDownloader
    {
        /// <summary>
        /// prevServerUrl + filename kullanılarak oluşturulan URL'in yalnızca path'i taşıdığı host dışına çıkmadığını doğrular.
        /// Aksi halde path içindeki '..' segmentleri UriBuilder/new Uri ile çözülerek host değiştirebiliyordu (SSRF).
        /// </summary>
        private static Uri BuildPrevServerUri(string prevServer, string filename)
        {
            // The base and the candidate are parsed separately so the resolved candidate can be
            // compared against the configured server.
            var baseUri = new Uri(prevServer, UriKind.Absolute);
            var candidate = new Uri(prevServer + filename, UriKind.Absolute);

            // Scheme, host and port must all match, so a name that resolves to another host or
            // port fails before any request is sent.
            if (!string.Equals(candidate.Scheme, baseUri.Scheme, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(candidate.Host, baseUri.Host, StringComparison.OrdinalIgnoreCase)
                || candidate.Port != baseUri.Port)
            {
                throw new InvalidOperationException("İndirme adresi önceki sunucu dışına çıkıyor: " + filename);
            }

            return candidate;
        }

        public static async Task<string> FileDownloadForPublishAsync(string filename, BaseConfig config, ProxySetting proxySetting, RemoteServerSettings? servers)
        {
            var uploadPath = config.UploadPath;
            // With no server settings, the download address is empty and only files already on
            // disk can succeed.
            var prevUIServer = servers?.PrevServerUrl ?? "";

            // A name given as a full address on the previous server is cut down to the part after
            // it; for example, the server address followed by img/a.png becomes img/a.png.
            if (!string.IsNullOrEmpty(prevUIServer) && filename.Contains(prevUIServer))
            {
                filename = filename.Replace(prevUIServer, "");
            }

            // filename mutlak yol olabilir; uploadPath altına göreli yola çevir.
            string relativePath = PublishFileTransfer.ToRelativePath(filename, config);
            // The safe path combiner is used so the relative path cannot be joined onto the upload
            // folder carelessly.
            string filePath = SafePathHelper.Combine(uploadPath, relativePath);
            // Blocked types are rejected before any directory is created or anything is
            // downloaded.
            if (SafePathHelper.IsBlockedServerFile(filePath))
            {
                throw new InvalidOperationException("Bu dosya türü kabul edilmiyor: " + Path.GetFileName(filePath));
            }
            var combinedDirectory = Path.GetDirectoryName(filePath);

            // The target folder is created ahead of time so File.Create below can write into it.
            if (!Directory.Exists(combinedDirectory))
            {
                Directory.CreateDirectory(combinedDirectory);
            }

            var globalProxy = (Host: proxySetting.Host, Port: proxySetting.Port, Username: proxySetting.Username, Password: proxySetting.Password);

            using (var client = new HttpClient())
            {
                // A proxy is added only when both host and port are set, and credentials only when
                // both username and password are set.
                var handler = new HttpClientHandler();
                // Global proxy settings apply if available
                if (!string.IsNullOrEmpty(globalProxy.Host) && !string.IsNullOrEmpty(globalProxy.Port))
                {
                    var proxy = new WebProxy
                    {
                        Address = new Uri($"http://{globalProxy.Host}:{globalProxy.Port}"),
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false
                    };
                    if (!string.IsNullOrEmpty(globalProxy.Username) && !string.IsNullOrEmpty(globalProxy.Password))
                        proxy.Credentials = new NetworkCredential(globalProxy.Username, globalProxy.Password);

                    handler.Proxy = proxy;
                }

                // The handler, with or without a proxy, is used only by this client.
                using (var proxyClient = new HttpClient(handler))
                {
                    // An existing file skips the network entirely, so a stale copy is never
                    // replaced.
                    if (!File.Exists(filePath))
                    {
                        // A missing file with no previous server cannot be recovered, so the
                        // method throws instead of trying a request.
                        if (string.IsNullOrWhiteSpace(prevUIServer))
                        {
                            throw new Exception("Dosya bu sunucuda yok (" + filePath + ") ve indirme adresi (Ayar: 'prevServerUrl') tanımlı değil. Gönderen sunucuda FilePublishMode=Upload ise dosyanın paketten önce yüklenmiş olması gerekirdi; gönderen sunucunun loglarında 'PublishSyncClient' satırlarını kontrol edin.");
                        }

                        try
                        {
                            // The stripped name is put back onto the server address here and
                            // checked for host escape before the request.
                            var fileUrl = BuildPrevServerUri(prevUIServer, filename);
                            HttpResponseMessage response = await proxyClient.GetAsync(fileUrl);

                            // Only a success status writes the file, so a failed response leaves
                            // no empty file behind.
                            if (response.IsSuccessStatusCode)
                            {
                                using (var fileStream = File.Create(filePath))
                                {
                                    await response.Content.CopyToAsync(fileStream);
                                    fileStream.Close();
                                }
                            }
                            else
                                throw new Exception($"Error downloading file: {prevUIServer}{filename}, Status Code: {response.StatusCode}");
                        }
                        catch (Exception ex)
                        {
                            // Every failure inside, including the status error and the host check,
                            // surfaces as a plain Exception whose message includes the file paths
                            // and the original message.
                            throw new Exception($"Error downloading file: {prevUIServer}{filename}  + filePath {filePath}  + filename = {relativePath}, {ex.Message}");
                        }
                    }
                }
            }

            // The returned path is web-relative, for example uploads/img/a.png, and does not
            // contain the upload folder on disk.
            return "uploads/" + relativePath;
        }
    }
}
