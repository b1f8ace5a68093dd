/*
 * Carries out user administration and token refresh on top of user, claim and log services. Each
 * operation loads the requesting user and reads their operation claims. A claim named admin or
 * systemadmin, in any case, gives full rights; otherwise the operation narrows what may be seen or
 * changed. Results come back in a GenericResponse whose success flag stays false, with a message
 * giving the reason, unless the operation completes. Audit entries go to the log service inside
 * try/catch, so a logging failure never aborts the work. Deletion sets status -2, which the admin
 * user list filters out, and refresh tokens are looked up and stored by hash and replaced on every
 * successful refresh.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Implements IUserManager. The async methods contain no await, so their service calls run
    /// synchronously before a completed task is returned.
    /// </summary>
    public class UserManager : IUserManager
    {
        /// <summary>
        /// Service dependencies, all set once by the constructor; no method reassigns them.
        /// </summary>
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IOperationClaimService _operationClaimService;
        private readonly IUserOperationClaimService _userOperationClaimService;
        private readonly IRolePermissionService _rolePermissionService;
        private readonly ILogService _logService;
        private readonly ITokenHelper _tokenHelper;

        public UserManager(IUserService userService, IMapper mapper, IOperationClaimService claimService, ILogService logService, IUserOperationClaimService userOperationClaimService, ITokenHelper tokenHelper, IRolePermissionService rolePermissionService)
        {
            _userService = userService;
            _mapper = mapper;
            _operationClaimService = claimService;
            _logService = logService;
            _userOperationClaimService = userOperationClaimService;
            _tokenHelper = tokenHelper;
            _rolePermissionService = rolePermissionService;
        }

        /// <summary>
        /// True when any claim name, lowercased, equals admin or systemadmin, so Admin and
        /// SYSTEMADMIN count too. An empty claim list gives false.
        /// </summary>
        private static bool IsAdmin(List<OperationClaim> claims) => claims.Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");

        public async Task<GenericResponse<object>> AddUserAsync(UserAddRequest userDto, int requestUserId, HttpRequest httpRequest)
        {
            var response = new GenericResponse<object>();

            var requestUser = _userService.GetById(requestUserId);
            if (requestUser?.Data == null)
            {
                response.message = "İstek yapan kullanıcı veritabanında bulunamadı";
                return response;
            }

            var requestClaims = _userService.GetClaims(requestUser.Data);

            // Non-admins may only give the new user a role whose claim ID they hold themselves.
            // Admins skip this check and may assign any role ID.
            if (!IsAdmin(requestClaims))
            {
                bool canAssignRole = requestClaims.Any(c => c.OC_ID == userDto.Role);
                if (!canAssignRole)
                {
                    response.message = "Kullanıcıya sahip olmadığınız bir rol atanamaz.";
                    return response;
                }
            }

            if (string.IsNullOrWhiteSpace(userDto.Password))
            {
                response.message = "Şifre boş olamaz";
                return response;
            }
            if (userDto.Password != userDto.RepeatPassword)
            {
                response.message = "Girilen şifreler eşleşmemektedir.";
                return response;
            }
            // Lookaheads demand a lowercase letter, an uppercase letter, a digit and one of
            // @$!%*?&#._-. The character class then allows only letters, digits and those symbols,
            // at least 8 in total. Abcdef1! passes, Abcdefg1 fails for lack of a symbol, and any
            // space fails.
            var passwordRegex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&#._-])[A-Za-z\d@$!%*?&#._-]{8,}$");
            if (!passwordRegex.IsMatch(userDto.Password))
            {
                response.message = "Şifre en az 8 karakter içermeli, en az bir büyük harf, bir küçük harf, bir rakam ve bir özel karakter içermelidir.";
                return response;
            }

            // The helper returns hash and salt together and both are stored side by side; the
            // plain password is not put on the entity.
            HashingHelper.CreatePasswordHash(userDto.Password, out byte[] passwordHash, out byte[] passwordSalt);

            User user = new User
            {
                USR_Email = userDto.Email,
                USR_FirstName = userDto.Firstname,
                USR_LastName = userDto.Lastname,
                USR_PasswordHash = passwordHash,
                USR_PasswordSalt = passwordSalt,
                USR_Status = 1
            };

            // Selected page IDs are kept as a JSON array string such as [3,7]; a null or empty
            // list stores null.
            user.USR_Pages = (userDto.CategoryPageIds != null && userDto.CategoryPageIds.Any())
                            ? JsonConvert.SerializeObject(userDto.CategoryPageIds)
                            : null;

            // The claim link below reads user.USR_ID, so this Add must run first and leave the new
            // key on the object.
            _userService.Add(user);

            // Audit failures are swallowed, so a logging error cannot block the already saved user
            // from getting its role.
            try { _logService.AddLog(requestUserId.ToString(), "USR_USER", "ADD", null, true, LogType.Authorization, GenericHelper.GetIPAddress(httpRequest), null, new { Mail = userDto.Email }); } catch { }

            // Exactly one role link is created, active with status 1, from the role ID checked
            // above.
            _userOperationClaimService.Add(new UserOperationClaim
            {
                UOC_UserID = user.USR_ID,
                UOC_OperationClaimID = userDto.Role,
                UOC_Status = 1
            });

            response.success = true;
            response.message = "Kullanıcı başarıyla eklendi";

            return response;
        }

        public async Task<GenericResponse<object>> DeleteUserAsync(int userId, int requestUserId, HttpRequest httpRequest)
        {
            var response = new GenericResponse<object>();

            var deleteUser = _userService.GetById(userId);
            if (deleteUser?.Data == null)
            {
                response.message = "Silinecek kullanıcı bulunamadı";
                return response;
            }

            // The self-delete check comes after the target lookup, so a missing target reports not
            // found even when the two IDs match.
            if (userId == requestUserId)
            {
                response.message = "Kendi hesabınızı silemezsiniz.";
                return response;
            }

            var requestUser = _userService.GetById(requestUserId);
            if (requestUser?.Data == null)
            {
                response.message = "İstek yapan kullanıcı veritabanında bulunamadı";
                return response;
            }

            var requestClaims = _userService.GetClaims(requestUser.Data);
            var targetClaims = _userService.GetClaims(deleteUser.Data);

            bool isRequestAdmin = IsAdmin(requestClaims);
            bool isTargetAdmin = IsAdmin(targetClaims);

            // Only the admin-target case is guarded here: a non-admin may delete any user who
            // holds no admin claim.
            if (!isRequestAdmin && isTargetAdmin)
            {
                response.message = "Admin kullanıcıyı yalnızca admin silebilir.";
                return response;
            }

            var entityUser = deleteUser.Data;
            // Soft delete: the row stays and status -2 marks it, which GetList excludes for
            // admins. Claim links are left as they are.
            entityUser.USR_Status = -2;

            _userService.Update(entityUser);
            try { _logService.AddLog(requestUserId.ToString(), "USR_USER", "DELETE", userId, true, LogType.Authorization, GenericHelper.GetIPAddress(httpRequest), null, null); } catch (Exception) { }

            response.success = true;
            response.message = "Kullanıcı başarıyla silindi";

            return response;
        }

        public async Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int requestUserId, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();

            var requestUser = _userService.GetById(requestUserId);
            if (requestUser?.Data == null)
            {
                response.message = "İstek yapan kullanıcı veritabanında bulunamadı";
                return response;
            }

            var requestClaims = _userService.GetClaims(requestUser.Data);

            bool isRequestAdmin = requestClaims.Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");

            // Non-admins may only edit their own record; admins may edit anyone.
            if (!isRequestAdmin && userDto.id != requestUserId)
            {
                response.message = "Admin olmayan kullanıcı sadece kendi bilgilerini güncelleyebilir.";
                return response;
            }

            var findedUser = _userService.GetById(userDto.id);
            if (findedUser?.Data == null)
            {
                response.message = "Güncellenecek kullanıcı veritabanında bulunamadı";
                return response;
            }
            var entityUser = findedUser.Data;

            // For non-admins the submitted claims must equal the stored ones as sets, so order and
            // duplicates do not matter. Stored {2,5} with submitted [5,2,2] passes, while [2]
            // fails. Null claims skip the check, and claims are only written for admins anyway.
            if (!isRequestAdmin && userDto.Claims != null)
            {

                var currentClaimIds = _userService.GetClaims(entityUser)
                .Select(c => c.OC_ID)
                .ToHashSet();

                var requestedClaimIds = userDto.Claims
                    .Select(c => c.Id)
                    .ToHashSet();

                if (!currentClaimIds.SetEquals(requestedClaimIds))
                {
                    response.message = "Rol değişikliğini yalnızca admin yapabilir.";
                    return response;
                }
            }

            // Email and names are copied for every caller who got this far. Status, publish flag,
            // pages and site access follow only for admins.
            entityUser.USR_Email = userDto.Email;
            entityUser.USR_FirstName = userDto.Firstname;
            entityUser.USR_LastName = userDto.Lastname;

            if (isRequestAdmin)
            {
                entityUser.USR_Status = userDto.Status;
                entityUser.USR_UsePublish = userDto.UsePublish;
                // Pages and access are stored as JSON array strings, or null when the list is
                // empty, matching how AddUserAsync stores pages.
                entityUser.USR_Pages = userDto.Pages.Any()
                          ? JsonConvert.SerializeObject(userDto.Pages)
                          : null;
                entityUser.USR_SiteAccess = userDto.Access.Any()
                          ? JsonConvert.SerializeObject(userDto.Access)
                          : null;
            }

            // The password changes only when both new fields are filled; leaving either empty
            // keeps the current hash and salt.
            if (!string.IsNullOrEmpty(userDto.Password) && !string.IsNullOrEmpty(userDto.RepeatPassword))
            {
                if (userDto.Password != userDto.RepeatPassword)
                {
                    response.message = "Girilen şifreler eşleşmiyor.";
                    return response;
                }
                // The current password is checked against the stored hash and salt for admins too.
                // An admin setting another user's password therefore needs that user's current
                // one.
                if (!HashingHelper.VerifyPasswordHash(userDto.CurrentPassword, entityUser.USR_PasswordHash, entityUser.USR_PasswordSalt))
                {
                    response.message = "Girilen mevcut şifre yanlış.";
                    return response;
                }

                // This rule differs from the one in AddUserAsync. It needs a lowercase letter, an
                // uppercase letter and any non-alphanumeric character, but no digit, and it allows
                // any characters. Abcdefg! passes here, though it would fail on creation.
                var passwordRegex = new Regex("^(?=.*[a-z])(?=.*[A-Z])(?=.*[^a-zA-Z0-9]).{8,}$");
                if (!passwordRegex.IsMatch(userDto.Password))
                {
                    response.message = "Şifre en az 8 karakter uzunluğunda olmalı, en az bir büyük harf, bir küçük harf ve bir özel karakter içermelidir.";
                    return response;
                }

                HashingHelper.CreatePasswordHash(userDto.Password, out byte[] passwordHash, out byte[] passwordSalt);
                entityUser.USR_PasswordSalt = passwordSalt;
                entityUser.USR_PasswordHash = passwordHash;
            }

            // The response success flag reflects only this update; the claim sync below runs
            // whatever Update returns.
            bool isSucceed = _userService.Update(entityUser);
            try { _logService.AddLog(requestUserId.ToString(), "USR_USER", "EDIT", entityUser.USR_ID, true, LogType.Authorization, GenericHelper.GetIPAddress(httpRequest), findedUser, entityUser); } catch (Exception) { }

            // Admins replace the claim set with the submitted one in two passes, both against the
            // claims read before any change. The first pass adds links for submitted IDs not yet
            // held; the second deletes links for held IDs that were not submitted. Held {1,2} with
            // submitted {2,3} adds 3 and deletes the link for 1.
            if (isRequestAdmin)
            {
                var currentClaims = _userService.GetClaims(entityUser);
                foreach (var item in userDto.Claims)
                {
                    if (currentClaims.FirstOrDefault(x => x.OC_ID == item.Id) == null)
                    {
                        _userOperationClaimService.Add(new UserOperationClaim
                        {
                            UOC_UserID = entityUser.USR_ID,
                            UOC_OperationClaimID = item.Id,
                            UOC_Status = 1
                        });
                    }
                }

                // All user-claim links are loaded once, so each removed claim's link row can be
                // found by user ID and claim ID without another service call.
                var userOperationClaims = _userOperationClaimService.GetList();

                foreach (var item in currentClaims)
                {
                    if (userDto.Claims.FirstOrDefault(x => x.Id == item.OC_ID) == null)
                    {
                        var sil = userOperationClaims.Data.FirstOrDefault(x => x.UOC_UserID == entityUser.USR_ID && x.UOC_OperationClaimID == item.OC_ID);
                        if (sil != null)
                        {
                            _userOperationClaimService.Delete(sil);
                        }
                    }
                }
            }

            response.success = isSucceed;
            response.message = isSucceed ? "Kullanıcı başarıyla güncellendi" : "Kullanıcı güncellenirken bir hata oluştu";
            return response;
        }

        public GenericResponse<List<ClaimDto>> GetClaimList(int userId)
        {
            var response = new GenericResponse<List<ClaimDto>>();

            var user = _userService.GetById(userId);
            if (!user.Success)
            {
                response.message = "Kullanıcı veritabanında bulunamadı";
                response.success = false;
                return response;
            }

            var authUserclaims = _userService.GetClaims(user.Data);
            // Only a claim named admin, in any case, unlocks the full list here. A user whose only
            // admin-like claim is systemadmin sees just the claims they hold.
            var isAdmin = authUserclaims.Any(t => t.OC_Name.ToLower() == "admin");

            var claims = _operationClaimService.GetList();

            if (!isAdmin)
            {
                if (claims.Success)
                {
                    claims.Data = claims.Data.Where(t => authUserclaims.Any(a => a.OC_ID == t.OC_ID)).ToList();
                }
            }

            // An empty result after filtering reports not found with success false. Otherwise the
            // claims are mapped in ascending ID order.
            if (claims.Success && claims.Data.Count > 0)
            {
                var claimDto = _mapper.Map<List<OperationClaim>, List<ClaimDto>>(claims.Data.OrderBy(x => x.OC_ID).ToList());
                response.success = true;
                response.data = claimDto;
                return response;
            }

            response.message = "Yetki bulunamadı";
            return response;
        }

        public GenericResponse<List<UserDto>> GetList(int userId)
        {
            var response = new GenericResponse<List<UserDto>>();

            var user = _userService.GetById(userId);
            if (!user.Success)
            {
                response.success = false;
                response.message = "Kullanıcı veritabanında bulunamadı";
                return response;
            }

            var claims = _userService.GetClaims(user.Data);

            bool isAdmin = claims.Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");

            var users = new List<User>();

            // Non-admins get a list holding only themselves. Admins get every user whose status is
            // not -2, that is, everyone not soft-deleted.
            if (!isAdmin)
            {
                users = _userService.GetList(t => t.USR_ID == userId);
            }
            else
            {
                users = _userService.GetList(t => t.USR_Status != -2);
            }

            if (users != null)
            {
                var userDto = _mapper.Map<List<User>, List<UserDto>>(users);

                // Claims are fetched per listed user with one GetById and one GetClaims call each,
                // so the number of calls grows with the number of users.
                foreach (var u in userDto)
                {
                    u.Claims = new List<ClaimDto>();

                    var currentUser = _userService.GetById(u.Id);
                    var currentUserClaims = _userService.GetClaims(currentUser.Data);

                    u.Claims = currentUserClaims.Select(cty => new ClaimDto
                    {
                        Id = cty.OC_ID,
                        Name = cty.OC_Name,
                        Status = cty.OC_Status
                    }).ToList();
                }

                response.data = userDto;
                response.success = true;
                return response;
            }

            response.message = "Kullanıcı bulunamadı";
            return response;
        }

        public async Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int userId, int requestUserId)
        {
            var response = new GenericResponse<UserDetailDto>();

            var user = _userService.GetById(requestUserId);
            if (!user.Success)
            {
                response.success = false;
                response.message = "Kullanıcı veritabanında bulunamadı";
                return response;
            }

            var claims = _userService.GetClaims(user.Data);

            // Non-admins have the requested ID swapped for their own, so they receive their own
            // details instead of an error.
            if (!claims.Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin"))
            {
                userId = requestUserId;
            }

            var findedUser = _userService.GetById(userId);
            if (findedUser.Success)
            {
                var userDto = _mapper.Map<User, UserDto>(findedUser.Data);
                var findedUserClaims = _userService.GetClaims(findedUser.Data);
                var claimsDto = _mapper.Map<List<OperationClaim>, List<ClaimDto>>(findedUserClaims.OrderBy(x => x.OC_ID).ToList());
                // The raw page text is kept so it can be read either as comma-separated numbers or
                // as JSON.
                userDto.Pages = findedUser.Data.USR_Pages;

                if (findedUser != null)
                {
                    // Null page text yields an empty list. When the text is a JSON array, the JSON
                    // read below replaces this list.
                    var pagesStrings = userDto.Pages?.Split(',').ToList();

                    // Comma parsing keeps only tokens that parse as int, so 3,x,7 gives [3,7].
                    // JSON text [3,7] splits into the tokens "[3" and "7]", which both fail to
                    // parse, leaving the list empty.
                    var outputuserDto = new UserDetailDto
                    {
                        id = userDto.Id,
                        Email = userDto.Email,
                        Firstname = userDto.Name,
                        Lastname = userDto.Surname,
                        Status = userDto.Status,
                        UsePublish = userDto.UsePublish,
                        Claims = claimsDto,
                        Pages = pagesStrings != null
                            ? pagesStrings
                                .Select(t => int.TryParse(t, out var val) ? val : (int?)null)
                                .Where(n => n != null).Select(n => n.Value)
                                .ToList()
                            : new List<int>()
                    };

                    if (!string.IsNullOrWhiteSpace(userDto.SiteAccess))
                    {
                        // Site access is read only as a JSON int array such as [1,4]; there is no
                        // comma-separated form for it.
                        outputuserDto.Access = JsonConvert.DeserializeObject<List<int>>(userDto.SiteAccess);
                    }

                    // Leading whitespace is ignored when deciding whether the page text is in the
                    // JSON form.
                    if (!string.IsNullOrWhiteSpace(userDto.Pages) && userDto.Pages.TrimStart().StartsWith("["))
                    {
                        outputuserDto.Pages = JsonConvert.DeserializeObject<List<int>>(userDto.Pages);
                    }

                    response.data = outputuserDto;
                    response.success = true;
                    return response;
                }
            }

            response.message = "Kullanıcı bulunamadı";
            return response;
        }

        public GenericResponse<string> RefreshToken(string refreshToken, out string newRefreshToken)
        {
            var response = new GenericResponse<string>();
            // Set first so every early return leaves the out value null and the caller has no new
            // token to hand out.
            newRefreshToken = null;

            // The presented token is hashed and matched against stored hashes, so the raw token is
            // never looked up directly.
            string refreshTokenHash = GenericHelper.Hash(refreshToken);

            var user = _userService.GetByRefreshTokenHash(refreshTokenHash);
            if (user == null)
            {
                response.message = "Unauthorized";
                return response;
            }

            // Unknown and expired tokens both get the same Unauthorized message.
            if (user.USR_RefreshTokenExpiry < DateTime.UtcNow)
            {
                response.message = "Unauthorized";
                return response;
            }

            var claims = _userService.GetClaims(user);
            var pages = _userService.GetAllowedPages(user);
            var permissions = _userService.GetPermissions(user);

            // The new access token carries the user's current claims, permissions and allowed
            // pages, so role changes made since login take effect at refresh.
            var accessToken = _tokenHelper.CreateToken(user, claims, permissions, pages);

            // Rotation: 64 random bytes become an 88-character Base64 string, and only its hash is
            // saved.
            newRefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            string newRefreshTokenHash = GenericHelper.Hash(newRefreshToken);

            // Overwriting the stored hash stops the presented token from matching again, and the
            // expiry restarts at seven days from now.
            user.USR_RefreshTokenHash = newRefreshTokenHash;
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);
            user.USR_RefreshTokenCreated = DateTime.UtcNow;

            _userService.Update(user);

            // Only the access token string goes into data; the new refresh token leaves through
            // the out parameter.
            response.data = accessToken.Token;
            response.success = true;
            return response;
        }
    }
}
