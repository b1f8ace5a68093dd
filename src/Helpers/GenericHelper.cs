/*
 * Static helpers used across the backend: the fixed permission catalogue that PermissionHandler
 * matches policies against, the client IP of a request, SHA-256 hashing, Turkish-aware slug
 * creation and AES encryption keyed from configuration. FolderPathHelper builds slug folder paths
 * with CreatorSlug. The only shared state is the catalogue list, which is built once;
 * GetUserPermissions returns that same instance on every call.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class GenericHelper
    {
        /// <summary>
        /// Role permissions and the Permissions claim hold these Ids, so an existing Id must keep
        /// its number. The list is handed out as is, so a caller who changes it changes it for
        /// every later caller.
        /// </summary>
        private static readonly List<PermissionDto> UserPermissions = new()
        {
            new PermissionDto { Id = 1, Key = "Dashboard.Manage", Description = "Gösterge paneli" },
            new PermissionDto { Id = 2, Key = "Page.Manage", Description = "Sayfa yönetimi" },
            new PermissionDto { Id = 3, Key = "Component.Manage", Description = "Bileşen yönetimi" },
            new PermissionDto { Id = 4, Key = "ComponentType.Manage", Description = "Bileşen tipi yönetimi" },
            new PermissionDto { Id = 5, Key = "Container.Manage", Description = "Container yönetimi" },
            new PermissionDto { Id = 6, Key = "File.Manage", Description = "Dosya yönetimi" },
            new PermissionDto { Id = 7, Key = "Folder.Manage", Description = "Klasör yönetimi" },
            new PermissionDto { Id = 8, Key = "Form.Manage", Description = "Form yönetimi" },
            new PermissionDto { Id = 9, Key = "Log.Manage", Description = "Log kayıtları" },
            new PermissionDto { Id = 10, Key = "User.Manage", Description = "Kullanıcı yönetimi" },
            new PermissionDto { Id = 11, Key = "Role.Manage", Description = "Rol ve yetki yönetimi" },
            new PermissionDto { Id = 12, Key = "ApiKey.Manage", Description = "API key yönetimi" },
            new PermissionDto { Id = 13, Key = "Version.Manage", Description = "Versiyon ve geri alma" },
            new PermissionDto { Id = 14, Key = "Publish.Manage", Description = "Yayınlama" },
        };

        /// <summary>
        /// The permission catalogue; role permissions store these ids.
        /// </summary>
        public static List<PermissionDto> GetUserPermissions() => UserPermissions;

        /// <summary>
        /// The first X-Forwarded-For entry when a proxy sent one, else the connection's address.
        /// </summary>
        public static string GetIPAddress(HttpRequest request)
        {
            // The null-conditional guards against a null request. A missing header gives an empty
            // value, and FirstOrDefault then returns null.
            var forwarded = request?.Headers["X-Forwarded-For"].FirstOrDefault();
            // The first entry of the forwarded chain is taken: "a, b" yields "a".
            if (!string.IsNullOrWhiteSpace(forwarded))
                return forwarded.Split(',')[0].Trim();
            // Falls back to the socket's remote address, or to an empty string when none is known.
            return request?.HttpContext?.Connection?.RemoteIpAddress?.ToString() ?? "";
        }

        /// <summary>
        /// SHA-256 of the UTF-8 text as lower-case hex.
        /// </summary>
        public static string Hash(string value)
        {
            // The 32 hash bytes become two hex digits each, so every result is 64 lower-case
            // characters and the same input always gives the same string.
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
        }

        /// <summary>
        /// "Default Container" gives "default-container"; Turkish letters become their Latin
        /// counterparts and every other run of non-alphanumerics one dash.
        /// </summary>
        public static string CreatorSlug(string text)
        {
            // Null, empty or whitespace-only text gives an empty slug.
            if (string.IsNullOrWhiteSpace(text))
                return "";
            // Lower-casing with the tr-TR culture maps 'I' to 'ı' and 'İ' to 'i'. Both then end up
            // as 'i' after the Replace calls.
            var slug = text.Trim().ToLower(new CultureInfo("tr-TR"))
                .Replace('ç', 'c').Replace('ğ', 'g').Replace('ı', 'i')
                .Replace('ö', 'o').Replace('ş', 's').Replace('ü', 'u');
            // Any other character, such as an accented letter not in the list, becomes part of a
            // non-alphanumeric run and turns into one dash. For example, "Şube / Ödeme" becomes
            // "sube / odeme" and then "sube-odeme".
            slug = Regex.Replace(slug, "[^a-z0-9]+", "-");
            // Strips the dashes left by leading or trailing punctuation. For example, "(Yeni)"
            // becomes "-yeni-" and then "yeni".
            return slug.Trim('-');
        }

        /// <summary>
        /// AES with a key derived from GeneralSettings:EncryptKey; the random IV leads the
        /// Base64 result.
        /// </summary>
        public static string Encrypt(string plainText, IConfiguration configuration)
        {
            // The Aes instance is disposed when the method returns.
            using var aes = Aes.Create();
            // SHA-256 always yields 32 bytes, so the cipher runs as AES-256 whatever the length of
            // the configured text.
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(configuration["GeneralSettings:EncryptKey"] ?? ""));
            // A fresh random IV on each call means the same text encrypts to a different result
            // each time.
            aes.GenerateIV();
            // EncryptCbc pads with PKCS7 by default, so the ciphertext length is the text length
            // rounded up to the next 16 bytes: a 10-byte text gives 16 bytes, a 16-byte text gives
            // 32.
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
            // The 16-byte IV comes first. A reader must split it off and use the same derived key
            // to decrypt.
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }
    }
}
