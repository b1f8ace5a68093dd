/*
 * Fetches files from a previous server into local storage when no local copy exists yet. Download
 * builds its local path from the configured parent folder, checks it stays inside that folder, and
 * pulls the file with WebClient under a process-wide lock, reporting failure through the returned
 * flag. FileDownloadForPublishAsync normalises a URL-like name into a path under UploadPath,
 * optionally routes the request through a proxy, and throws on any failure. Both reuse an existing
 * local file without contacting the server and both rely on IsWithin to reject names that resolve
 * outside their base folder.
 */
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Config;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Utilities
{
    public class FileDownloader
    {
        /// <summary>
        /// Static, so every Download call in the process shares it and only one WebClient transfer
        /// runs at a time; FileDownloadForPublishAsync does not take it.
        /// </summary>
        private static readonly object Locker = new object();

        /// <summary>
        /// Returns (local path, true) on success and (error message, false) on failure instead of
        /// throwing, except for exceptions raised by directory creation.
        /// </summary>
        public static (string, bool) Download(string filename, BaseConfig _config)
        {
            var hostDir = _config.UploadPath;
            var relativePath = _config.UploadParentFolder;     

            var tmpFilename = filename;
            // Plain concatenation with no separator added, so a parent folder "files/" and name
            // "a/b.png" give "files/a/b.png".
            var fileUrl = relativePath + tmpFilename;

            // Full-path resolution means a name containing ".." that climbs out of the parent
            // folder is refused before any directory is created.
            if (!IsWithin(relativePath, fileUrl))
                return ($"Dosya indirme başarısız: geçersiz dosya yolu {filename}", false);

            string? directory1 = System.IO.Path.GetDirectoryName(fileUrl);
            if (!System.IO.Directory.Exists(directory1))
                System.IO.Directory.CreateDirectory(directory1);

            // An existing local file is returned as is, with no check against the remote copy.
            if (!System.IO.File.Exists(fileUrl))
            {
                try
                {
                    var newUrl = "";
                    if (_config.PrevUI.EndsWith("/"))                    
                        newUrl = _config.PrevUI + filename;                    
                    else
                        newUrl = _config.PrevUI + "/" + filename;

                    lock (Locker) {
                        using (WebClient client = new WebClient())
                        {
                            client.DownloadFile(new Uri(newUrl), fileUrl);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is logged to the console and also returned, stack trace
                    // included, as the message part of the tuple.
                    Console.WriteLine("Dosya indirme başarısız: " + ex.Message + " <--> " + ex.StackTrace);
                    return ($"Dosya indirme başarısız: {ex.Message} <--> {ex.StackTrace}", false);
                }
            }
            return (fileUrl, true);
        }

        /// <summary>
        /// Returns the stored file's path as "uploads/&lt;relative path&gt;", whether it was
        /// downloaded now or already present; any failure is thrown.
        /// </summary>
        public static async Task<string> FileDownloadForPublishAsync(string filename, BaseConfig config, ProxyConfig proxySetting)
        {
            string hostDir = config.UploadPath;
            string prevUIServer = config.PrevServer;
            if (filename.Contains(prevUIServer))            
                filename = filename.Replace(prevUIServer, "");
            // A leading "uploads" segment is dropped, so the example continues as "img/a.png"
            // before being placed under UploadPath.
            var parts = filename.Split('/');
            if (parts.FirstOrDefault() == "uploads")            
                parts = parts.Skip(1).ToArray();
            string relativePath = string.Join("/", parts);

            // Path.Combine discards hostDir when relativePath is rooted, which the IsWithin check
            // right after also catches.
            string filePath = Path.Combine(hostDir, relativePath);
            if (!IsWithin(hostDir, filePath))
                throw new Exception($"Error downloading file: invalid file path {filename}");
            var downPath = Path.GetDirectoryName(filePath);

            if (!Directory.Exists(downPath))
                Directory.CreateDirectory(downPath);

            var _host = proxySetting.Host;
            var _port = proxySetting.Port;
            var _username = proxySetting.Username;
            var _password = proxySetting.Password;

            // PROXY:PORT:USERNAME:PASSWORD

            using (var _httpClient = new HttpClient())
            {
                // HttpClientHandler oluştur
                var handler = new HttpClientHandler();
                var proxyData = new
                {
                    Host = _host,
                    Port = _port,
                    Username = _username,
                    Password = _password
                };

                // WebProxy oluştur
                if (!String.IsNullOrEmpty(proxyData.Host) && !String.IsNullOrEmpty(proxyData.Port))
                {
                    // The proxy is used only when both host and port are non-empty; otherwise the
                    // handler keeps its default proxy behaviour.
                    var _proxy1 = new WebProxy()
                    {
                        Address = new Uri($"http://{proxyData.Host}:{proxyData.Port}"), // Burada 'http://' kullanılmalı
                        BypassProxyOnLocal = false,
                        UseDefaultCredentials = false
                    };

                    // Kullanıcı adı ve şifre varsa ekle
                    if (!String.IsNullOrEmpty(_username) && !String.IsNullOrEmpty(_password))
                    {
                        // Credentials are attached only when both username and password are given.
                        _proxy1.Credentials = new NetworkCredential(proxyData.Username, proxyData.Password);
                    }

                    // Proxy ayarlarını HttpClientHandler'a ekle
                    handler.Proxy = _proxy1;
                }

                // HttpClient'ı handler ile oluştur
                HttpClient httpClient = new HttpClient(handler);

                if (!System.IO.File.Exists(filePath))
                {
                    try
                    {  
                        // The request uses the name after prefix stripping but before "uploads" is
                        // removed, so the remote path keeps its original segments.
                        // The request stays on the previous server: a name that would change the
                        // scheme, host or port of the joined URL is refused.
                        var _fileUri = new Uri($"{prevUIServer}{filename}");
                        if (Uri.Compare(_fileUri, new Uri(prevUIServer), UriComponents.SchemeAndServer, UriFormat.SafeUnescaped, StringComparison.OrdinalIgnoreCase) != 0)
                            throw new Exception($"Error downloading file: invalid file url {filename}");
                        HttpResponseMessage _filePathResponse = await httpClient.GetAsync(_fileUri);
                        // A non-success status throws here, which the catch below rewraps with the
                        // local paths added.
                        if (_filePathResponse.IsSuccessStatusCode)
                        {
                            // Stream olarak indir
                            using (var stream = File.Create(filePath))
                            {
                                await _filePathResponse.Content.CopyToAsync(stream);
                                stream.Close();
                            }
                        }
                        else
                        {
                            throw new Exception($"Error downloading file: {prevUIServer}{filename}, Status Code: {_filePathResponse.StatusCode}");
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        // Every failure in the try, including the URL check and status errors,
                        // becomes a plain Exception whose message joins the remote URL, local
                        // path, relative name and inner message; the original exception is not
                        // attached.
                        throw new Exception($"Error downloading file: {prevUIServer}{filename}  + filePath {filePath}  + filename = {relativePath}, {ex.Message}");
                        
                    }
                }               
            }            
            
            // Forward slashes throughout and the "uploads" segment restored, so the example yields
            // "uploads/img/a.png".
            return $"uploads/{relativePath}";
            
        }

        /// <summary>
        /// Adding a trailing separator to the resolved base stops sibling folders sharing its
        /// prefix from matching: base "/data/up" becomes "/data/up/", so "/data/upload/x" is
        /// refused. The comparison is ordinal, so letter case must match.
        /// </summary>
        private static bool IsWithin(string baseDir, string path)
        {
            // An empty base means the current working directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!Path.EndsInDirectorySeparator(root))
                root += Path.DirectorySeparatorChar;
            // Relative paths resolve against the current working directory, the same as the base.
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }
    }
}
