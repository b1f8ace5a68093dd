/*
 * Authenticates dashboard users and API-key clients and manages their session tokens, relying on
 * injected services for users, logging, role permissions, API keys and token creation. Password
 * login and API-key login both end in _tokenHelper.CreateToken. Password login also issues a
 * random refresh token, and only its hash is saved on the user record. GetUserIdFromTokenAsync
 * reads the bearer header and is reused by ChangePasswordAsync and LogoutAsync to find the caller,
 * and both of those raise USR_TokenVersion before saving the user. MeAsync rebuilds the caller's
 * profile, roles and effective permission list from a raw token string.
 */
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;

using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;


namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Holds no state beyond the injected services, so each call works only from its request and
    /// what those services return.
    /// </summary>
    public class AuthManager : IAuthManager
    {
        private readonly ITokenHelper _tokenHelper;
        private readonly IUserService _userService;
        private readonly ILogService _logService;
        private readonly IRolePermissionService _rolePermissionService;
        private readonly IApiKeyService _apiKeyService;

        public AuthManager(ITokenHelper tokenHelper, IUserService userService, ILogService logService, IRolePermissionService rolePermissionService, IApiKeyService apiKeyService)
        {
            _tokenHelper = tokenHelper;
            _userService = userService;
            _logService = logService;
            _rolePermissionService = rolePermissionService; 
            _apiKeyService = apiKeyService;
        }
        /// <summary>
        /// Sets success only when the Authorization header starts with "Bearer ", the remainder
        /// passes _tokenHelper.ValidateToken, and a sub, nameid or id claim parses as an int. Any
        /// other case returns the response untouched. There are no awaits, so the task completes
        /// synchronously.
        /// </summary>
        public async Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest request)
        {
            GenericResponse<int> response = new GenericResponse<int>();
            var authHeader = request.Headers["Authorization"].FirstOrDefault();
            // The prefix check is case-sensitive, so a header such as "bearer abc" is handled as
            // if it were missing.
            if (string.IsNullOrEmpty(authHeader) ||
                !authHeader.StartsWith("Bearer "))
            {
                return response;
            }

            var token = authHeader.Substring("Bearer ".Length).Trim();
            var principal = _tokenHelper.ValidateToken(token);

            if (principal == null)
            {
                return response;
            }

            // The first claim matching any of the three types wins, in the order the principal
            // lists its claims rather than the order of the checks.
            var idClaim = principal.Claims.FirstOrDefault(c =>
                c.Type == JwtRegisteredClaimNames.Sub ||
                c.Type == "nameid" ||
                c.Type == "id");

            if (idClaim != null && int.TryParse(idClaim.Value, out int userId))
            {
                response.success = true;
                response.data = userId;
            }
            return response;
        }
        /// <summary>
        /// Unlike the user id lookup, data starts as an empty list, so every early return still
        /// hands back a non-null list, with success left unset.
        /// </summary>
        public async Task<GenericResponse<List<int>?>> GetUserPermissionsFromTokenAsync(HttpRequest request)
        {
            GenericResponse<List<int>?> response = new GenericResponse<List<int>?>{data = new List<int>()};
            var authHeader = request.Headers["Authorization"].FirstOrDefault();
            if (string.IsNullOrEmpty(authHeader) ||
                !authHeader.StartsWith("Bearer "))
            {
                return response;
            }

            var token = authHeader.Substring("Bearer ".Length).Trim();
            var principal = _tokenHelper.ValidateToken(token);

            if (principal == null)
            {
                return response;
            }

            var idClaim = principal.Claims.FirstOrDefault(c =>
                c.Type == "Permissions");

            // The Permissions claim is one comma-separated string; for example "3,7,12" yields [3,
            // 7, 12].
            if (idClaim is not null && string.IsNullOrEmpty(idClaim.Value) == false)
            {
                var perms = idClaim.Value.Split(",").ToList();
                foreach (var item in perms)
                {
                    // int.Parse throws on any non-numeric piece, such as an empty entry after a
                    // trailing comma, and that exception propagates out of this method instead of
                    // producing a response.
                    response.data.Add(int.Parse(item));
                }
                response.success = true;
            }
            return response;
        }
        /// <summary>
        /// A missing user and a wrong password return different messages but log the same
        /// LOGIN_FAILED entry. On success the user is saved with a new refresh token and last-login
        /// data before the access token is built.
        /// </summary>
        public async Task<GenericResponse<AccessToken?>> LoginAsync(UserForLoginDto request, HttpRequest httpReq)
        {
            GenericResponse<AccessToken?> response = new GenericResponse<AccessToken?>();

            var user = _userService.GetByMail(request.Email);
            if (user == null)
            {
                response.success = false;
                response.message = "Kullanıcı bulunamadı";
                _logService.AddLog(null, "USR_USER", "LOGIN", null, false, LogType.LOGIN_FAILED, GenericHelper.GetIPAddress(httpReq), new { Message = response.message }, null, null);
                return response;
            }

            if (!HashingHelper.VerifyPasswordHash(request.Password, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                response.success = false;
                response.message = "Kullanıcı adı veya şifre yanlış";
                _logService.AddLog(null, "USR_USER", "LOGIN", null, false, LogType.LOGIN_FAILED, GenericHelper.GetIPAddress(httpReq), new { Message = response.message }, null, null);
                return response;
            }

            // Refresh token üret
            string refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            // Only the hash of the Base64 text of 64 random bytes is stored, so the plain value
            // exists only in the returned token.
            string refreshHash = GenericHelper.Hash(refreshToken);

            user.USR_RefreshTokenHash = refreshHash;
            // The refresh token expires seven days after this login, measured in UTC.
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7); // 7 gün
            user.USR_RefreshTokenCreated = DateTime.UtcNow;
            // Son sisteme giriş saati ve son giriş yapılan ip'nin db'ye yazılması işlemi
            user.USR_LastLoginDate = DateTime.UtcNow;
            user.USR_LastLoginIP = GenericHelper.GetIPAddress(httpReq);

            // Saved before the token is created, so an exception in the later steps still leaves
            // the new refresh hash and login data on the user.
            _userService.Update(user);

            var claims = _userService.GetClaims(user);
            var pages = _userService.GetAllowedPages(user);

            var permissions = _userService.GetPermissions(user);

            var accessToken = _tokenHelper.CreateToken(user, claims, permissions, pages);
            // Assigning the plain value into RefreshYoken here means the caller receives the only
            // usable copy of the refresh token.
            accessToken.RefreshYoken = refreshToken; // plain halini dön, DB’de sadece hash saklanıyor
            _logService.AddLog(null, "USR_USER", "LOGIN", null, true, LogType.LOGIN, GenericHelper.GetIPAddress(httpReq));

            response.data = accessToken;
            response.success = true;

            return response;
        }
        /// <summary>
        /// Looks up the stored key by the first two segments of the presented key and compares
        /// hashes in fixed time. It then checks status, expiry and owner before issuing a token
        /// that carries the owner's identity plus the key's own claim ids.
        /// </summary>
        public async Task<GenericResponse<AccessToken?>> LoginWithApiKeyAsync(string apiKey, HttpRequest httpReq)
        {
            var res = new GenericResponse<AccessToken?>();
            var ip = GenericHelper.GetIPAddress(httpReq);

            // Format: dyno_<prefix>_<secret...>
            var parts = apiKey.Split('_', 3);
            // The split limit of 3 keeps any further underscores inside the secret; for example
            // "dyno_ab12_x_y" gives "dyno", "ab12" and "x_y", and the lookup prefix becomes
            // "dyno_ab12".
            if (parts.Length < 3 || parts[0] != "dyno")
            {
                res.success = false;
                res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", null, false, LogType.LOGIN_FAILED, ip, new { Reason = "format" });
                return res;
            }

            var prefix = $"{parts[0]}_{parts[1]}";
            var key = await _apiKeyService.GetByPrefix(prefix);
            // Format, lookup and hash failures all return the same message and differ only in the
            // logged Reason.
            if (key == null || key.Data == null)
            {
                res.success = false;
                res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", null, false, LogType.LOGIN_FAILED, ip, new { Reason = "notfound" });
                return res;
            }

            // Hash karşılaştırma (sabit süreli)
            var providedHash = GenericHelper.Hash(apiKey);
            // The whole presented key is hashed, not just the secret segment. The stored hash is
            // trimmed, and a null one becomes empty, so the comparison below runs on an empty byte
            // array instead of throwing.
            var storedHash = (key.Data.API_KeyHash ?? "").Trim();
            // FixedTimeEquals returns false at once when lengths differ; for equal lengths its
            // time does not depend on where the bytes differ.
            if (!System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                    System.Text.Encoding.UTF8.GetBytes(providedHash),
                    System.Text.Encoding.UTF8.GetBytes(storedHash)))
            {
                res.success = false;
                res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", key.Data.API_ID, false, LogType.LOGIN_FAILED, ip, new { Reason = "hash" });
                return res;
            }

            // Status, expiry and owner are checked only after the hash matches, and these three
            // failures return without writing a log entry.
            if (key.Data.API_Status != 1)
            {
                res.success = false;
                res.message = "API key iptal edilmiş";
                return res;
            }

            // A key with no expiry never expires; the value is compared with UtcNow, so it has to
            // be stored in UTC.
            if (key.Data.API_ExpiresAt.HasValue && key.Data.API_ExpiresAt.Value < DateTime.UtcNow)
            {
                res.success = false;
                res.message = "API key süresi dolmuş";
                return res;
            }

            var owner = _userService.GetById(key.Data.API_OwnerUserId)?.Data;
            // A missing owner and a USR_Status of -1 are the only owner states rejected here.
            if (owner == null || owner.USR_Status == -1) 
            {
                res.success = false;
                res.message = "API key sahibi pasif/silinmiş";
                return res;
            }

            // Sahibin gerçek claim'leri, sayfaları, izinleri
            var ownerClaims = _userService.GetClaims(owner);
            var ownerPermissions = _userService.GetPermissions(owner);
            var ownerPages = _userService.GetAllowedPages(owner);
            // A failed or empty claim-id lookup becomes an empty array, so the key's scope reaches
            // CreateToken as empty rather than null.
            var keyClaimIds = (await _apiKeyService.GetClaimIds(key.Data.API_ID)).Data?.ToArray() ?? Array.Empty<int>();

            // Token: owner identity + key scope
            var accessToken = _tokenHelper.CreateToken(owner, ownerClaims, ownerPermissions, ownerPages, keyClaimIds);

            // LastUsedAt is written only after the token is built, so no earlier failure changes
            // it.
            key.Data.API_LastUsedAt = DateTime.UtcNow;
            await _apiKeyService.Update(key.Data);

            _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", key.Data.API_ID, true, LogType.LOGIN, ip);

            res.data = accessToken;
            res.success = true;
            return res;
        }
        /// <summary>
        /// Identifies the caller from the bearer header and verifies the old password. It checks
        /// that the new password matches its repeat and passes ValidatePassword. Then it replaces
        /// hash, salt, token version and refresh token in a single Update and returns a freshly
        /// built token.
        /// </summary>
        public async Task<GenericResponse<AccessToken?>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest httpReq)
        {
            var res = new GenericResponse<AccessToken?>();

            var userIdResp = await GetUserIdFromTokenAsync(httpReq);
            if (!userIdResp.success)
            {
                res.success = false;
                res.message = "Kullanıcı doğrulanamadı";
                return res;
            }

            var userId = userIdResp.data;
            var userResp = _userService.GetById(userId);
            if (!userResp.Success)
            {
                res.success = false;
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            var user = userResp.Data;

            // 1) Eski şifre kontrolü
            if (!HashingHelper.VerifyPasswordHash(req.oldPass, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                res.success = false;
                res.message = "Mevcut şifre hatalı";
                return res;
            }

            // 2) Yeni şifre eşleşme kontrolü
            if (req.newPass != req.newPassAgain)
            {
                res.success = false;
                res.message = "Yeni şifreler eşleşmiyor";
                return res;
            }
            // 2.1) Şifre kuralları doğrulaması
            var pwdValidation = ValidatePassword(req.newPass);
            if (pwdValidation != null)
            {
                res.success = false;
                res.message = pwdValidation;
                return res;
            }

            // 3) Yeni şifreyi hash’le
            HashingHelper.CreatePasswordHash(req.newPass, out var passwordHash, out var passwordSalt);
            user.USR_PasswordHash = passwordHash;
            user.USR_PasswordSalt = passwordSalt;

            // Raised here and in LogoutAsync, so the saved version after a password change always
            // differs from the one the user held before it.
            user.USR_TokenVersion++;

            // 4) Yeni refresh token oluştur
            var refreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            user.USR_RefreshTokenHash = GenericHelper.Hash(refreshToken);
            user.USR_RefreshTokenCreated = DateTime.UtcNow;
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);

            // Hash, salt, token version and refresh fields are all saved by this one call, before
            // the new token is created from the updated user.
            _userService.Update(user);

            // 5) Token’ları doğrudan oluştur
            var claims = _userService.GetClaims(user);
            var pages = _userService.GetAllowedPages(user);
            var permissions = _userService.GetPermissions(user);

            var accessToken = _tokenHelper.CreateToken(user, claims, permissions, pages);
            // gerçek refresh token her zaman döndüğünden emin olalım
            accessToken.RefreshYoken = refreshToken;

            // Log
            _logService.AddLog(user.USR_ID.ToString(), "USR_USER", "CHANGE_PASSWORD", null, true, LogType.PasswordChanged, GenericHelper.GetIPAddress(httpReq));

            res.success = true;
            res.message = "Şifre başarıyla güncellendi";
            res.data = accessToken;
            return res;
        }

        /// <summary>
        /// Returns the message of the first broken rule, or null when all pass. Checks run in the
        /// order length, lower case, upper case, special character, so "abcdefgh" passes the first
        /// two and fails at the upper-case check. No digit is required.
        /// </summary>
        private string? ValidatePassword(string password)
        {
            if (password.Length < 8)
                return "Şifre en az 8 karakter olmalıdır";

            // char.IsLower and char.IsUpper accept any Unicode letter case, not only ASCII
            // letters.
            if (!password.Any(char.IsLower))
                return "Şifre en az 1 küçük harf içermelidir";

            if (!password.Any(char.IsUpper))
                return "Şifre en az 1 büyük harf içermelidir";

            // Any character that is neither a letter nor a digit counts as special, including a
            // space.
            if (!password.Any(c => !char.IsLetterOrDigit(c)))
                return "Şifre en az 1 özel karakter içermelidir";

            return null;
        }


        /// <summary>
        /// Finds the caller the same way as ChangePasswordAsync, clears the refresh token fields
        /// and raises the token version in one Update. It then logs the LOGOUT action under
        /// LogType.LOGIN.
        /// </summary>
        public async Task<GenericResponse<bool>> LogoutAsync(HttpRequest httpReq)
        {
            var res = new GenericResponse<bool>();
            // 1) Authorization header'dan userId çek
            var userIdResp = await GetUserIdFromTokenAsync(httpReq);
            if (!userIdResp.success)
            {
                res.success = false;
                res.message = "Kullanıcı doğrulanamadı";
                return res;
            }

            var userId = userIdResp.data;
            var userResp = _userService.GetById(userId);
            if (!userResp.Success)
            {
                res.success = false;
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            var user = userResp.Data;

            // 2) Refresh token'ları temizle
            user.USR_RefreshTokenHash = null;
            user.USR_RefreshTokenCreated = null;
            user.USR_RefreshTokenExpiry = null;

            // The version is raised as in ChangePasswordAsync, so the saved value differs from the
            // one held before logout.
            user.USR_TokenVersion++;

            _userService.Update(user);

            _logService.AddLog(user.USR_ID.ToString(), "USR_USER", "LOGOUT", null, true, LogType.LOGIN, GenericHelper.GetIPAddress(httpReq));

            res.success = true;
            res.data = true;
            return res;
        }
        /// <summary>
        /// Takes the token as a string instead of reading the header. It validates the token, then
        /// reads it a second time with ReadJwtToken only to get the email claim.
        /// </summary>
        public async Task<GenericResponse<UserDto?>> MeAsync(string token, HttpRequest request)
        {
            GenericResponse<UserDto?> response = new GenericResponse<UserDto?>();
            var principal = _tokenHelper.ValidateToken(token);
            if (principal == null)
            {
                return response;
            }

            var handler = new JwtSecurityTokenHandler();
            var jwt = handler.ReadJwtToken(token);

            // First throws when the token has no claim named exactly "email", and that exception
            // propagates out of this method.
            var email = jwt.Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(email);
            if (user == null)
            {
                return response;
            }
            // Roles are ordered by OC_ID, so Claims and the permission loop below both see them in
            // ascending id order.
            List<ClaimDto> claims = _userService.GetClaims(user).OrderBy(t => t.OC_ID).Select(t => new ClaimDto
            {
                Id = t.OC_ID,
                Name = t.OC_Name,
                Status = t.OC_Status
            }).ToList();
            List<RolePermission> permissions = new List<RolePermission>();
            // A role id of 1 or 2 gives the user every permission from
            // GenericHelper.GetUserPermissions, and stored role permissions are then not read.
            if (claims.Any(t => t.Id == 1 || t.Id == 2))
            {
                permissions = GenericHelper.GetUserPermissions().Select(t => new RolePermission() { ROLE_PermissionId = t.Id }).ToList();
            }
            else
            {
                foreach (var item in claims)
                {
                    // A role whose lookup fails adds nothing and the loop continues with the next
                    // role.
                    var permresult = _rolePermissionService.GetRolePermissionsByRoleId(item.Id);
                    if (permresult.Success)
                        permissions.AddRange(permresult.Data);
                }
            }
            // Roles can grant overlapping permissions; DistinctBy keeps the first entry per
            // permission id, so roles giving [4, 5] and [5, 9] produce [4, 5, 9].
            permissions = permissions.DistinctBy(t => t.ROLE_PermissionId).ToList();


            var userDto = new UserDto(user, permissions);
            // Claims is assigned only when the user has at least one role; otherwise the value set
            // by UserDto's constructor remains.
            if (claims.Any())
            {
                userDto.Claims = claims;
            }
            response.success = true;
            response.data = userDto;
            return response;
        }
    }
}
