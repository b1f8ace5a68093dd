/*
 * Authenticates admin-panel users and wraps every outcome in a GenericResponse. Password and
 * API-key sign-in both load a user through IUserService, gather its claims, permissions and
 * allowed pages, and pass them to ITokenHelper.CreateToken. Later requests are tied back to a user
 * by reading the Bearer header, validating it through ITokenHelper and pulling the id or
 * permission list out of the claims; ChangePasswordAsync and LogoutAsync rely on
 * GetUserIdFromTokenAsync for that. Each change to the user row is saved through
 * IUserService.Update before a token is built. Sign-in, password change and logout each write an
 * audit entry through ILogService.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Managers
{
    public class AuthManager : IAuthManager
    {
        private readonly ITokenHelper _tokenHelper;

        private readonly IUserService _userService;

        private readonly ILogService _logService;

        private readonly IRolePermissionService _rolePermissionService;

        private readonly IApiKeyService _apiKeyService;

        public AuthManager(
            ITokenHelper tokenHelper,
            IUserService userService,
            ILogService logService,
            IRolePermissionService rolePermissionService,
            IApiKeyService apiKeyService
            )
        {
            _tokenHelper = tokenHelper;

            _userService = userService;

            _logService = logService;

            _rolePermissionService = rolePermissionService;

            _apiKeyService = apiKeyService;
        }

        /// <summary>
        /// Returns success false with data 0 when the header is missing or lacks the exact,
        /// case-sensitive "Bearer " prefix, when validation fails, or when there is no integer id.
        /// Callers must check success rather than data.
        /// </summary>
        public async Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest request)
        {
            var result = new GenericResponse<int>();

            var authHeader = request.Headers["Authorization"].FirstOrDefault();

            if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Bearer "))
            {
                return result;
            }

            // Trim removes whitespace left after the scheme, so "Bearer  abc " yields "abc".
            var token = authHeader.Substring("Bearer ".Length).Trim();

            var principal = _tokenHelper.ValidateToken(token);

            if (principal == null)
            {
                return result;
            }

            // The first claim of type sub, nameid or id wins, in the order the principal lists its
            // claims rather than the order written here. For example, a sub of "42" gives data 42,
            // while a non-numeric value leaves success false.
            var userIdClaim = principal.Claims.FirstOrDefault(c =>
                c.Type == "sub" ||
                c.Type == "nameid" ||
                c.Type == "id");

            if (userIdClaim != null && int.TryParse(userIdClaim.Value, out int userId))
            {
                result.success = true;
                result.data = userId;
            }

            return result;
        }

        /// <summary>
        /// Unlike the id lookup, data is always a list and stays empty on every failure path, so
        /// callers can iterate it without a null check.
        /// </summary>
        public async Task<GenericResponse<List<int>>> GetUserPermissionsFromTokenAsync(HttpRequest request)
        {
            var result = new GenericResponse<List<int>>() { data = new List<int>() };

            var authHeader = request.Headers["Authorization"].FirstOrDefault();

            if (string.IsNullOrEmpty(authHeader) || !authHeader.StartsWith("Bearer "))
            {
                return result;
            }

            var token = authHeader.Substring("Bearer ".Length).Trim();

            var principal = _tokenHelper.ValidateToken(token);

            if (principal == null)
            {
                return result;
            }

            var permissionsClaim = principal.Claims.FirstOrDefault(c =>
                c.Type == "Permissions");

            if (permissionsClaim != null && !string.IsNullOrEmpty(permissionsClaim.Value))
            {
                // The claim holds comma-separated ids, so "3,7,12" becomes [3, 7, 12]. Each piece
                // goes through int.Parse, so an empty or non-numeric piece such as the middle one
                // in "3,,7" throws instead of being skipped.
                var permissionIds = permissionsClaim.Value.Split(',').ToList();
                foreach (var permissionId in permissionIds)
                {
                    result.data.Add(int.Parse(permissionId));
                }

                result.success = true;
            }

            return result;
        }

        /// <summary>
        /// Looks the user up by e-mail and checks the password against the stored hash and salt. It
        /// then issues a fresh refresh token and an access token. Both failure paths write an Error
        /// audit entry with the caller's IP and a null user id.
        /// </summary>
        public async Task<GenericResponse<AccessToken>> LoginAsync(UserForLoginDto request, HttpRequest httpReq)
        {
            var result = new GenericResponse<AccessToken>();

            var user = _userService.GetByMail(request.Email);

            if (user == null)
            {
                result.success = false;

                result.message = "Kullanıcı bulunamadı";

                _logService.AddLog(
                        null,
                        "USR_USER",
                        "LOGIN",
                        null,
                        false,
                        LogType.Error,
                        GenericHelper.GetIPAddress(httpReq),
                        oldvalue: result.message);

                return result;
            }

            if (!HashingHelper.VerifyPasswordHash(request.Password, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                result.success = false;

                result.message = "Kullanıcı adı veya şifre yanlış";

                _logService.AddLog(
                                   null,
                                   "USR_USER",
                                   "LOGIN",
                                   null,
                                   false,
                                   LogType.Error,
                                   GenericHelper.GetIPAddress(httpReq),
                                   oldvalue: result.message);

                return result;
            }

            // 64 random bytes Base64-encode to an 88-character string. Only its hash is stored on
            // the user, and the raw value leaves the method once, inside the returned token.
            var refreshTokenRaw = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));

            var refreshTokenHash = GenericHelper.Hash(refreshTokenRaw);

            // Each sign-in overwrites the previous hash, so only the newest refresh token matches
            // the stored one. The expiry is set seven days ahead in UTC.
            user.USR_RefreshTokenHash = refreshTokenHash;
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);
            user.USR_RefreshTokenCreated = DateTime.UtcNow;
            user.USR_LastLoginDate = DateTime.UtcNow;
            user.USR_LastLoginIP = GenericHelper.GetIPAddress(httpReq);

            // Persists the refresh-token hash and login stamp before the access token is created.
            _userService.Update(user);


            var claims = _userService.GetClaims(user);

            var allowedPages = _userService.GetAllowedPages(user);

            var permissions = _userService.GetPermissions(user);

            // The access token is built from the user's claims, permissions and allowed pages. The
            // raw refresh token is attached to it afterwards through RefreshYoken.
            var accessToken = _tokenHelper.CreateToken(user, claims, permissions, allowedPages);

            accessToken.RefreshYoken = refreshTokenRaw;

            _logService.AddLog(
                             null,
                             "USR_USER",
                             "LOGIN",
                             null,
                             true,
                             LogType.Info,
                             GenericHelper.GetIPAddress(httpReq));

            result.data = accessToken;

            result.success = true;

            return result;
        }

        /// <summary>
        /// Accepts keys of the form dyno_&lt;part&gt;_&lt;rest&gt;. The first two parts form the
        /// lookup prefix, and the whole key is hashed and compared with the stored hash. The record
        /// must then be active and unexpired, and its owner must be live, before a token is issued
        /// for that owner.
        /// </summary>
        public async Task<GenericResponse<AccessToken>> LoginWithApiKeyAsync(string apiKey, HttpRequest httpReq)
        {
            var res = new GenericResponse<AccessToken>();
            var ip = GenericHelper.GetIPAddress(httpReq);

            // The limit of 3 keeps any further underscores in the last part: "dyno_ab12_x_y" gives
            // ["dyno", "ab12", "x_y"] and the prefix "dyno_ab12". A key with fewer than two
            // underscores fails here.
            var parts = apiKey.Split('_', 3);
            if (parts.Length < 3 || parts[0] != "dyno")
            {
                res.success = false; res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", null, false, LogType.Error, ip, oldvalue: "format");
                return res;
            }

            var prefix = parts[0] + "_" + parts[1];
            // The prefix only selects the record; the secret part is proved by the hash comparison
            // below.
            var keyResult = await _apiKeyService.GetByPrefix(prefix);

            if (keyResult == null || keyResult.Data == null)
            {
                res.success = false; res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", null, false, LogType.Error, ip, oldvalue: "notfound");
                return res;
            }

            // Hash + sabit zamanlı karşılaştırma
            var inputHash = GenericHelper.Hash(apiKey);
            // A null stored hash is compared as an empty string, and Trim removes whitespace
            // stored around the hash.
            var stored = (keyResult.Data.API_KeyHash ?? "").Trim();
            // FixedTimeEquals compares the UTF-8 bytes of both hashes and returns false at once
            // when their lengths differ. For equal lengths, its running time does not depend on
            // where the bytes first differ.
            if (!CryptographicOperations.FixedTimeEquals(
                    Encoding.UTF8.GetBytes(inputHash),
                    Encoding.UTF8.GetBytes(stored)))
            {
                res.success = false; res.message = "Geçersiz API key";
                _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", keyResult.Data.API_ID, false, LogType.Error, ip, oldvalue: "hash");
                return res;
            }

            // Status and expiry are checked only after the hash matched, and these rejections
            // return without an audit entry. Status 1 is the only accepted value.
            if (keyResult.Data.API_Status != 1)
            {
                res.success = false; res.message = "API key iptal edilmiş";
                return res;
            }
            // A key with no expiry never expires; a key whose expiry lies before the current UTC
            // time is refused.
            if (keyResult.Data.API_ExpiresAt.HasValue && keyResult.Data.API_ExpiresAt.Value < DateTime.UtcNow)
            {
                res.success = false; res.message = "API key süresi dolmuş";
                return res;
            }

            var owner = _userService.GetById(keyResult.Data.API_OwnerUserId)?.Data;
            // A missing owner, or one with USR_Status -1, is refused; any other status passes.
            if (owner == null || owner.USR_Status == -1)
            {
                res.success = false; res.message = "API key sahibi pasif/silinmiş";
                return res;
            }

            // Owner'ın izinlerini topla (normal login ile aynı yol) — API key OwnerUserId user id'si
            var ownerClaims = _userService.GetClaims(owner);
            // The owner's rights are gathered the same way as in LoginAsync. The key's own claim
            // ids are passed to CreateToken as an extra argument.
            var ownerPermissions = _userService.GetPermissions(owner);
            var ownerPages = _userService.GetAllowedPages(owner);

            // Key'in kendi claim'leri
            var keyClaimIds = (await _apiKeyService.GetClaimIds(keyResult.Data.API_ID))?.Data ?? new List<int>();

            // When GetClaimIds returns null or has no data, an empty array is passed rather than
            // null.
            var accessToken = _tokenHelper.CreateToken(owner, ownerClaims, ownerPermissions, ownerPages, keyClaimIds.ToArray());

            // LastUsedAt is stamped only after every check has passed. Unlike LoginAsync, a key
            // sign-in creates no refresh token.
            keyResult.Data.API_LastUsedAt = DateTime.UtcNow;
            await _apiKeyService.Update(keyResult.Data);

            _logService.AddLog(null, "API_APIKEY", "MCP_LOGIN", keyResult.Data.API_ID, true, LogType.Info, ip);

            res.data = accessToken; res.success = true;
            return res;
        }

        /// <summary>
        /// Identifies the user from the Bearer token, then checks in order the current password,
        /// that both new entries match, and the strength rules. The first failing check sets the
        /// message and returns without saving.
        /// </summary>
        public async Task<GenericResponse<AccessToken>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest httpReq)
        {
            var res = new GenericResponse<AccessToken>();

            var userIdResult = await GetUserIdFromTokenAsync(httpReq);
            if (!userIdResult.success)
            {
                res.success = false;
                res.message = "Kullanıcı doğrulanamadı";
                return res;
            }

            // The user id comes from the validated token, never from the request body.
            var userResult = _userService.GetById(userIdResult.data);
            if (!userResult.Success)
            {
                res.success = false;
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            var user = userResult.Data;

            // ESKİ ŞİFRE DOĞRULAMA
            if (!HashingHelper.VerifyPasswordHash(req.oldPass, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                res.success = false;
                res.message = "Mevcut şifre hatalı";
                return res;
            }

            // ŞİFRE EŞLEŞME
            if (req.newPass != req.newPassAgain)
            {
                res.success = false;
                res.message = "Yeni şifreler eşleşmiyor";
                return res;
            }

            // ŞİFRE KURALLARI VALIDATION
            var passwordValidation = ValidatePassword(req.newPass);
            // ValidatePassword returns null when every rule passes, and otherwise the message for
            // the first rule broken.
            if (passwordValidation != null)
            {
                res.success = false;
                res.message = passwordValidation;
                return res;
            }

            // ŞİFRE HASH OLUŞTUR
            HashingHelper.CreatePasswordHash(
                req.newPass,
                out byte[] passwordHash,
                out byte[] passwordSalt);

            // CreatePasswordHash produced a new salt with the hash, so both are replaced together
            // for VerifyPasswordHash to succeed at the next sign-in.
            user.USR_PasswordHash = passwordHash;
            user.USR_PasswordSalt = passwordSalt;



            // The token version increment and the new refresh-token hash are both persisted by the
            // single Update below.
            user.USR_TokenVersion++;

            var refreshTokenRaw = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            user.USR_RefreshTokenHash = GenericHelper.Hash(refreshTokenRaw);
            user.USR_RefreshTokenCreated = DateTime.UtcNow;
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);


            // Saved before the new access token is built, so a failure in token creation still
            // leaves the new password in place.
            _userService.Update(user);

            // YENİ ACCESS TOKEN OLUŞTUR
            var claims = _userService.GetClaims(user);
            var allowedPages = _userService.GetAllowedPages(user);
            var permissions = _userService.GetPermissions(user);

            var accessToken = _tokenHelper.CreateToken(user, claims, permissions, allowedPages);
            // The caller receives a fresh access and refresh token pair in place of the ones it
            // signed in with.
            accessToken.RefreshYoken = refreshTokenRaw;

            // AUDIT LOG
            _logService.AddLog(
                  user.USR_ID.ToString(),
                  "USR_USER",
                  "CHANGE_PASSWORD",
                 null,
                  true,
                  LogType.PasswordChange,
                  GenericHelper.GetIPAddress(httpReq)
                  );

            res.success = true;
            res.message = "Şifre başarıyla güncellendi";
            res.data = accessToken;

            return res;
        }

        /// <summary>
        /// Rules are checked in order: length, lowercase, uppercase, special character. No digit is
        /// required, and length counts UTF-16 chars. For example, "abcdefgh" fails on uppercase,
        /// "Abcdefg1" fails on the special-character rule, and "Abcdefg!" passes.
        /// </summary>
        private string ValidatePassword(string password)
        {
            if (password.Length < 8)
                return "Şifre en az 8 karakter olmalıdır";

            if (!password.Any(char.IsLower))
                return "Şifre en az 1 küçük harf içermelidir";

            if (!password.Any(char.IsUpper))
                return "Şifre en az 1 büyük harf içermelidir";

            // Any character that is neither a letter nor a digit counts, including a space or
            // punctuation.
            if (!password.Any(c => !char.IsLetterOrDigit(c)))
                return "Şifre en az 1 özel karakter içermelidir";

            return null;
        }


        /// <summary>
        /// Clears the stored refresh-token hash and its dates and increments the token version, all
        /// in one Update. An unauthenticated or unknown caller gets success false, and nothing is
        /// changed.
        /// </summary>
        public async Task<GenericResponse<bool>> LogoutAsync(HttpRequest httpReq)
        {
            var res = new GenericResponse<bool>();

            var userIdResult = await GetUserIdFromTokenAsync(httpReq);
            if (!userIdResult.success)
            {
                res.success = false;
                res.message = "Kullanıcı doğrulanamadı";
                return res;
            }

            var userResult = _userService.GetById(userIdResult.data);
            if (!userResult.Success)
            {
                res.success = false;
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            var user = userResult.Data;

            // 🔒 REFRESH TOKEN İPTAL

            user.USR_RefreshTokenHash = null;
            user.USR_RefreshTokenCreated = null;
            user.USR_RefreshTokenExpiry = null;
            user.USR_TokenVersion++;

            _userService.Update(user);

            // AUDIT LOG
            _logService.AddLog(
                  user.USR_ID.ToString(),
                  "USR_USER",
                  "LOGOUT",
                 null,
                  true,
                  LogType.Info,
                  GenericHelper.GetIPAddress(httpReq)
                  );

            res.success = true;
            res.data = true;

            return res;
        }

        /// <summary>
        /// Takes the raw token rather than the request header and finds the user by the email
        /// claim. It returns a UserDto with roles sorted by id and a de-duplicated permission list.
        /// </summary>
        public async Task<GenericResponse<UserDto>> MeAsync(string token, HttpRequest request)
        {
            var result = new GenericResponse<UserDto>();

            var principal = _tokenHelper.ValidateToken(token);

            if (principal == null)
            {
                return result;
            }

            // Either the short "email" type or the ClaimTypes.Email URI is accepted, and the first
            // match wins.
            var emailClaim = principal.Claims
                                .FirstOrDefault(claim => claim.Type == "email" || claim.Type == ClaimTypes.Email)
                                ?.Value;

            if (string.IsNullOrEmpty(emailClaim))
            {
                return result;
            }

            var user = _userService.GetByMail(emailClaim);
            // A valid token whose e-mail no longer matches a user (deleted or renamed) fails here.
            if (user == null)
            {
                return result;
            }

            // Kullanıcının rollerini alıp ClaimDto'ya dönüştürelim
            var userClaims = _userService.GetClaims(user)
                .OrderBy(t => t.OC_ID)
                .Select(t => new ClaimDto
                {
                    Id = t.OC_ID,
                    Name = t.OC_Name,
                    Status = t.OC_Status,
                })
                .ToList();

            // Kullanıcının izinlerini toplayalım (rol 1 veya 2 ise tüm izinler)
            var userRolePermissions = new List<RolePermission>();

            // Claim ids 1 and 2 skip the per-role lookup. Instead, the full list from
            // GenericHelper.GetUserPermissions is used, wrapped in RolePermission objects that
            // carry only the permission id.
            if (userClaims.Any(t => t.Id == 1 || t.Id == 2))
            { 
                userRolePermissions = GenericHelper.GetUserPermissions().Select(t => new RolePermission { ROLE_PermissionId = t.Id }).ToList();
            }
            else
            {
                foreach (var userClaim in userClaims)
                {
                    // Otherwise each role's permissions are fetched in turn. A role whose lookup
                    // fails is skipped rather than failing the whole call.
                    var resp = _rolePermissionService.GetRolePermissionsByRoleId(userClaim.Id);

                    if (resp.Success)
                    {
                        userRolePermissions.AddRange(resp.Data);
                    }
                }
            }

            // Keeps one entry per permission id, the first seen: [4, 7] from one role and [7, 9]
            // from another become [4, 7, 9].
            userRolePermissions = userRolePermissions.DistinctBy(t => t.ROLE_PermissionId).ToList();

            var userDto = new UserDto(user, userRolePermissions);

            // Claims are assigned only when the user has at least one; otherwise the value UserDto
            // set stays.
            if (userClaims.Any())
            {
                userDto.Claims = userClaims;
            }

            result.success = true;

            result.data = userDto;

            return result;
        }
    }
}
