/*
 * Handles user administration and session renewal: creating, soft-deleting and editing users,
 * listing users and claims, and issuing a new access token from a refresh token. Each method works
 * through the injected services and reports its outcome in a GenericResponse, and early returns
 * set only a Turkish message. EditUserAsync, GetList and GetUserByIdAsync first load the
 * requesting user and treat a claim named admin or systemadmin, in any case, as administrator
 * rights. Those rights widen what the caller may read or change. Audit log writes are wrapped so
 * that a logging error never changes the result.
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
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Dashboard.Backend.BLL.Managers
{
    public class UserManager : IUserManager
    {
        private readonly IUserService _userService;
        private readonly IMapper _mapper;
        private readonly IOperationClaimService _operationClaimService;
        private readonly IUserOperationClaimService _userOperationClaimService;
        private readonly IRolePermissionService _rolePermissionService;
        private readonly ILogService _logService;
        private readonly ITokenHelper _tokenHelper;

        public UserManager(IUserService userService, IMapper mapper, IOperationClaimService claimService, ILogService logService, IUserOperationClaimService userOperationClaimService, ITokenHelper tokenHelper, IRolePermissionService rolePermissionService)
        {
            this._userService = userService;
            this._mapper = mapper;
            this._operationClaimService = claimService;
            _logService = logService;
            _userOperationClaimService = userOperationClaimService;
            _tokenHelper = tokenHelper;
            _rolePermissionService = rolePermissionService;
        }

        #region user add edit delete
        public async Task<GenericResponse<object>> AddUserAsync(UserAddRequest userDto, int requestUserId, HttpRequest httpRequest)
        {
            var response = new GenericResponse<object>();

            // Checked before the regex so that an empty or whitespace-only password gets its own
            // message instead of the longer rule text.
            if (string.IsNullOrWhiteSpace(userDto.Password))
            {
                response.message = "Şifre boş olamaz";
                return response;
            }

            // The repeat check runs before the strength rule, so a mismatched pair is reported
            // even when both passwords are weak.
            if (userDto.Password != userDto.RepeatPassword)
            {
                response.message = "Girilen şifreler eşleşmemektedir.";
                return response;
            }

            // Requires a lower-case letter, an upper-case letter, a digit and one of @$!%*?&#._-,
            // and allows only those characters, with at least 8 in total. For example, "Abcdef1!"
            // passes, "Abcdefg!" fails for lack of a digit, and "Abcdef1 !" fails because a space
            // is not allowed.
            var PasswordRegex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*\d)(?=.*[@$!%*?&#._-])[A-Za-z\d@$!%*?&#._-]{8,}$");

            if (!PasswordRegex.IsMatch(userDto.Password))
            {
                response.message = "Şifre en az 8 karakter içermeli, en az bir büyük harf, bir küçük harf, bir rakam ve bir özel karakter içermelidir.";
                return response;
            }

            byte[] passwordHash, passwordSalt;
            // Only the hash and salt are kept on the entity; the plain password goes no further
            // than this call.
            HashingHelper.CreatePasswordHash(userDto.Password, out passwordHash, out passwordSalt);

            // New users start with status 1; DeleteUserAsync later sets -2, and the admin branch
            // of GetList hides those users.
            var userToBeAdded = new User
            {
                USR_Email = userDto.Email,
                USR_FirstName = userDto.Firstname,
                USR_LastName = userDto.Lastname,
                USR_PasswordHash = passwordHash,
                USR_PasswordSalt = passwordSalt,
                USR_Status = 1,
            };

            // Allowed pages are stored as a JSON array, so ids 2 and 7 become "[2,7]"; a null or
            // empty list stores null. GetUserByIdAsync reads this format back through its JSON
            // branch.
            userToBeAdded.USR_Pages = userDto.CategoryPageIds != null && userDto.CategoryPageIds.Any() ? JsonConvert.SerializeObject(userDto.CategoryPageIds) : null;

            _userService.Add(userToBeAdded);

            try
            {
                // The audit entry records only the new user's email, not the password fields. Any
                // exception from logging is dropped, so the add still reports success.
                _logService.AddLog(requestUserId.ToString(), "USR_USER", "ADD", null, true, LogType.SecureAdmin, GenericHelper.GetIPAddress(httpRequest), null, new { userDto.Email }, null);
            }
            catch
            {
            }

            // The single role from the request becomes an active claim link. It uses the USR_ID
            // held on the entity once Add has run, so this step has to follow Add.
            _userOperationClaimService.Add(new UserOperationClaim
            {
                UOC_UserID = userToBeAdded.USR_ID,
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

            var user = _userService.GetById(userId);

            // A null result or a null Data both yield the not-found message without changing
            // anything.
            if (user == null || user.Data == null)
            {
                response.message = "Silinecek kullanıcı bulunamadı";
                return response;
            }

            var modifedUser = _mapper.Map<User, UserDto>(user.Data);

            var newUser = user.Data;
            // Soft delete: the row stays and status -2 marks it; the admin listing in GetList
            // filters -2 out.
            newUser.USR_Status = -2;

            _userService.Update(newUser);

            try
            {
                _logService.AddLog(requestUserId.ToString(), "USR_USER", "DELETE", userId, true, LogType.SecureAdmin, GenericHelper.GetIPAddress(httpRequest), null, null, null);
            }
            catch (Exception)
            {
            }

            response.success = true;
            response.message = "Kullanıcı başarıyla silindi";
            return response;
        }

        public async Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int requestUserId, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();

            var requestUser = _userService.GetById(requestUserId);

            if (requestUser == null || requestUser.Data == null)
            {
                response.message = "İstek yapan kullanıcı veritabanında bulunamadı";
                return response;
            }

            // Admin rights are decided by the requester's stored claims, not by anything in the
            // request body.
            var isAdmin = _userService.GetClaims(requestUser.Data).Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");
            // A non-admin passing another user's id is refused here, before that user is loaded.
            if (!isAdmin && userDto.id != requestUserId)
            {
                response.message = "Admin olmayan kullanıcı sadece kendi bilgilerini güncelleyebilir.";
                return response;
            }

            var user = _userService.GetById(userDto.id);
            var oldUser = user;
            if (user == null || user.Data == null)
            {
                response.message = "Güncellenecek kullanıcı veritabanında bulunamadı";
                return response;
            }

            var entityUser = user.Data;
            entityUser.USR_Email = userDto.Email;
            entityUser.USR_FirstName = userDto.Firstname;
            entityUser.USR_LastName = userDto.Lastname;
            // Status, publish flag, pages and site access change only for admins. Pages and Access
            // are stored as JSON arrays, or as null when empty.
            if (isAdmin)
            {
                entityUser.USR_Status = userDto.Status;
                entityUser.USR_UsePublish = userDto.UsePublish;
                entityUser.USR_Pages = userDto.Pages.Any() ? JsonConvert.SerializeObject(userDto.Pages) : null;
                entityUser.USR_SiteAccess = userDto.Access.Any() ? JsonConvert.SerializeObject(userDto.Access) : null;
            }

            // A password change happens only when both new fields are filled; leaving either one
            // empty keeps the stored hash and skips the current-password check.
            if (!string.IsNullOrEmpty(userDto.Password) && !string.IsNullOrEmpty(userDto.RepeatPassword))
            {
                if (userDto.Password != userDto.RepeatPassword)
                {
                    response.message = "Girilen şifreler eşleşmiyor.";
                    return response;
                }
                // The current password must verify against the stored hash and salt before a new
                // one is accepted.
                if (!HashingHelper.VerifyPasswordHash(userDto.CurrentPassword, entityUser.USR_PasswordHash, entityUser.USR_PasswordSalt))
                {
                    response.message = "Girilen mevcut şifre yanlış.";
                    return response;
                }

                // This rule differs from the one in AddUserAsync. It asks for a lower-case letter,
                // an upper-case letter and any character that is not a letter or digit, with 8 or
                // more characters of any kind, and needs no digit. For example, "Abcdefg!" passes
                // here.
                var regex = new Regex(@"^(?=.*[a-z])(?=.*[A-Z])(?=.*[^a-zA-Z0-9]).{8,}$");

                if (!regex.IsMatch(userDto.Password))
                {
                    response.message = "Şifre en az 8 karakter uzunluğunda olmalı, en az bir büyük harf, bir küçük harf ve bir özel karakter içermelidir.";
                    return response;
                }

                byte[] passwordHash, passwordSalt;
                HashingHelper.CreatePasswordHash(userDto.Password, out passwordHash, out passwordSalt);

                entityUser.USR_PasswordSalt = passwordSalt;
                entityUser.USR_PasswordHash = passwordHash;
            }

            // The boolean from Update decides the final success flag and message.
            var result = _userService.Update(entityUser);

            try
            {
                // Both the loaded record and the edited entity are handed to the log as before and
                // after values.
                _logService.AddLog(requestUserId.ToString(), "USR_USER", "EDIT", entityUser.USR_ID, true, LogType.SecureAdmin, GenericHelper.GetIPAddress(httpRequest), oldUser, entityUser, null);
            }
            catch (Exception)
            {
            }

            // Makes the user's claim links match userDto.Claims: it first adds a link for each
            // requested claim the user lacks, then deletes the link for each held claim that was
            // not requested. For example, with claims {1,2} held and {2,3} requested, it adds 3
            // and deletes 1.
            if (isAdmin)
            {
                var authUserclaims = _userService.GetClaims(entityUser);
                foreach (var item in userDto.Claims)
                {
                    if (authUserclaims.FirstOrDefault(x => x.OC_ID == item.Id) == null)
                    {
                        _userOperationClaimService.Add(new UserOperationClaim()
                        {
                            UOC_UserID = entityUser.USR_ID,
                            UOC_OperationClaimID = item.Id,
                            UOC_Status = 1
                        });
                    }
                }

                // The whole link table is loaded once and searched, for each claim being removed,
                // for the row tying this user to that claim; if no row is found, nothing is
                // deleted.
                var userOperationClaims = _userOperationClaimService.GetList();
                foreach (var item in authUserclaims)
                {
                    if (userDto.Claims.FirstOrDefault(x => x.Id == item.OC_ID) == null)
                    {
                        var db = userOperationClaims.Data.FirstOrDefault(x => x.UOC_UserID == entityUser.USR_ID && x.UOC_OperationClaimID == item.OC_ID);
                        if (db != null)
                            _userOperationClaimService.Delete(db);
                    }
                }
            }
            response.success = result;
            response.message = result ? "Kullanıcı başarıyla güncellendi" : "Kullanıcı güncellenirken bir hata oluştu";
            return response;
        }
        #endregion

        #region get methods
        public GenericResponse<List<ClaimDto>> GetClaimList(int userId)
        {
            GenericResponse<List<ClaimDto>> response = new GenericResponse<List<ClaimDto>>();

            var user = _userService.GetById(userId);
            // Only Success is checked here before Data is passed to GetClaims.
            if (!user.Success)
            {
                response.message = "Kullanıcı veritabanında bulunamadı";
                response.success = false;
                return response;
            }

            var authUserclaims = _userService.GetClaims(user.Data);

            // Only the name admin counts here, so a user holding systemadmin without admin gets
            // the filtered list.
            bool AdminExists = authUserclaims.Any(t => t.OC_Name.ToLower() == "admin");

            var claimList = _operationClaimService.GetList();

            // Non-admins see just the claims they hold, picked from the full list. If the list
            // call failed, the filter is skipped and the check below reports that no claims were
            // found.
            if (!AdminExists && claimList.Success)
            {
                claimList.Data = claimList.Data.Where(t => authUserclaims.Any(a => a.OC_ID == t.OC_ID)).ToList();
            }

            if (claimList.Success && claimList.Data.Count > 0)
            {
                // Claims are sorted by OC_ID before mapping, so callers get a stable order.
                var objJson = _mapper.Map<List<OperationClaim>, List<ClaimDto>>(claimList.Data.OrderBy(x => x.OC_ID).ToList());

                response.success = true;
                response.data = objJson;
                return response;
            }

            response.message = "Yetki bulunamadı";
            return response;
        }

        public GenericResponse<List<UserDto>> GetList(int userId)
        {
            GenericResponse<List<UserDto>> response = new GenericResponse<List<UserDto>>();

            var user = _userService.GetById(userId);
            if (!user.Success)
            {
                response.success = false;
                response.message = "Kullanıcı veritabanında bulunamadı";
                return response;
            }

            bool isAdmin = _userService.GetClaims(user.Data).Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");

            List<User>? entityUsers = new List<User>();

            // Non-admins get a list holding only their own record; admins get every user whose
            // status is not -2, the soft-delete mark.
            if (!isAdmin)
            {
                entityUsers = _userService.GetList(t => t.USR_ID == userId);
            }
            else
            {
                entityUsers = _userService.GetList(t => t.USR_Status != -2);
            }

            if (entityUsers != null)
            {
                var dtoUsers = _mapper.Map<List<User>, List<UserDto>>(entityUsers);
                // Claims are fetched separately for each listed user, costing one GetById and one
                // GetClaims call per user.
                foreach (var item in dtoUsers)
                {
                    item.Claims = new List<ClaimDto>();
                    var userResult = _userService.GetById(item.Id);
                    var userClaims = _userService.GetClaims(userResult.Data);
                    item.Claims = userClaims.Select(cty => new ClaimDto
                    {
                        Id = cty.OC_ID,
                        Name = cty.OC_Name,
                        Status = cty.OC_Status
                    }).ToList();
                }

                response.data = dtoUsers;
                response.success = true;
                return response;
            }

            response.message = "Kullanıcı bulunamadı";
            return response;
        }

        public async Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int userId, int requestUserId)
        {
            var response = new GenericResponse<UserDetailDto>();

            var requestedUser = _userService.GetById(requestUserId);
            if (!requestedUser.Success)
            {
                response.success = false;
                response.message = "Kullanıcı veritabanında bulunamadı";
                return response;
            }

            bool isAdmin = _userService.GetClaims(requestedUser.Data).Any(t => t.OC_Name.ToLower() == "admin" || t.OC_Name.ToLower() == "systemadmin");

            // A non-admin asking for another id silently receives their own details instead of an
            // error.
            if (!isAdmin)
            {
                userId = requestUserId;
            }

            var result = _userService.GetById(userId);

            if (result.Success)
            {
                var user = _mapper.Map<User, UserDto>(result.Data);
                var entityUserClaims = _userService.GetClaims(result.Data);
                var dtoClaims = _mapper.Map<List<OperationClaim>, List<ClaimDto>>(entityUserClaims.OrderBy(x => x.OC_ID).ToList());

                // Pages is copied raw from the entity because it is parsed below in either of two
                // formats.
                user.Pages = result.Data.USR_Pages;

                if (result != null)
                {
                    // The comma split handles a plain list, so "3,5" gives 3 and 5. Parts that are
                    // not integers are dropped: "[3,5]" splits into "[3" and "5]" and yields an
                    // empty list until the JSON branch below replaces it.
                    var pages = user.Pages?.Split(',').ToList();

                    var userDetail = new UserDetailDto()
                    {
                        id = user.Id,
                        Email = user.Email,
                        Firstname = user.Name,
                        Lastname = user.Surname,
                        Status = user.Status,
                        UsePublish = user.UsePublish,
                        Claims = dtoClaims,
                        Pages = pages != null ? pages.Select(t =>
                        {
                            int n;
                            return int.TryParse(t, out n) ? (int?)n : null;
                        }).Where(n => n.HasValue).Select(n => n.Value).ToList() : new List<int>()
                    };

                    if (!string.IsNullOrWhiteSpace(user.SiteAccess))
                    {
                        // SiteAccess is read as a JSON integer array, the format EditUserAsync
                        // writes.
                        userDetail.Access = JsonConvert.DeserializeObject<List<int>>(user.SiteAccess);
                    }

                    // When Pages is a JSON array, it is read as one and replaces the comma-split
                    // result.
                    if (!string.IsNullOrWhiteSpace(user.Pages) && user.Pages.TrimStart().StartsWith("["))
                    {
                        userDetail.Pages = JsonConvert.DeserializeObject<List<int>>(user.Pages);
                    }

                    response.data = userDetail;
                    response.success = true;
                    return response;
                }
            }

            response.message = "Kullanıcı bulunamadı";
            return response;
        }

        /// <summary>
        /// Refresh tokens are matched by hash: the incoming value is hashed and then looked up, so
        /// only hashes are ever compared or stored.
        /// </summary>
        public GenericResponse<string> RefreshToken(string refreshToken, out string newRefreshToken)
        {
            var response = new GenericResponse<string>();
            // newRefreshToken stays null on every failure path, so a caller gets a new refresh
            // token only together with a success.
            newRefreshToken = null;

            string incomingHash = GenericHelper.Hash(refreshToken);

            var user = _userService.GetByRefreshTokenHash(incomingHash);

            if (user == null)
            {
                response.message = "Unauthorized";
                return response;
            }

            // Expiry is compared in UTC, matching how it is written below.
            if (user.USR_RefreshTokenExpiry < DateTime.UtcNow)
            {
                response.message = "Unauthorized";
                return response;
            }

            var userClaims = _userService.GetClaims(user);
            List<int> pages = _userService.GetAllowedPages(user);
            var permissions = _userService.GetPermissions(user);
            // The new access token carries the user's claims, permissions and allowed pages.
            var accessToken = _tokenHelper.CreateToken(user, userClaims, permissions, pages);

            // Rotation: 64 random bytes, Base64-encoded to an 88-character string, replace the old
            // token. Only its hash is saved, so the previous token no longer matches any user.
            newRefreshToken = Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));
            var newHash = GenericHelper.Hash(newRefreshToken);

            user.USR_RefreshTokenHash = newHash;
            // The new refresh token is valid for 7 days from now.
            user.USR_RefreshTokenExpiry = DateTime.UtcNow.AddDays(7);
            user.USR_RefreshTokenCreated = DateTime.UtcNow;

            _userService.Update(user);

            response.data = accessToken.Token;
            response.success = true;

            return response;
        }
        #endregion
    }

}
