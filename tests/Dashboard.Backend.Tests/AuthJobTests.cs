/*
 * Make creates roles and users through the program's own managers, acting as the seeded admin. It
 * reads or edits rows directly through a new DashboardContext on each call. AuthJobTests drives
 * login, API-key login, refresh-token rotation, password change, logout, token readers, permission
 * policies and captcha checks. It asserts both on the returned results and on the rows and audit
 * entries those calls leave behind. All tests share one database, so names are made unique, and
 * audit checks look only at log rows after a mark taken with LastLogId or filter by user id.
 */
using System.Security.Claims;
using Dashboard.Backend.API;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Rows the auth and user/role/API-key job tests make through the program's managers, and
    /// reads of what the jobs wrote.
    /// </summary>
    internal static class Make
    {
        /// <summary>
        /// Every user made by Make.User starts with this password, and Login uses it by default. It
        /// must be a const so the Theory's InlineData attributes can use it.
        /// </summary>
        public const string Password = "Passw0rd!";

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so Unique("role-") gives "role-"
        /// followed by eight hex characters.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// The admin is looked up by the seeded email on each call.
        /// </summary>
        public static int AdminId() => Row<User>(u => u.USR_Email == Seed.AdminEmail).USR_ID;

        public static T Row<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter) where T : class
        {
            using var db = new DashboardContext();
            // SingleOrDefault returns null when no row matches and throws when more than one
            // matches, so filters must pick out at most one row. AsNoTracking, with a context
            // disposed on return, gives a detached snapshot of the row as it is stored now.
            return db.Set<T>().AsNoTracking().SingleOrDefault(filter);
        }

        public static List<T> Rows<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter) where T : class
        {
            using var db = new DashboardContext();
            return db.Set<T>().AsNoTracking().Where(filter).ToList();
        }

        public static void Set<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter, Action<T> change) where T : class
        {
            using var db = new DashboardContext();
            // Loads every matching row as tracked entities, applies the change to each, and saves
            // them all in one SaveChanges. If nothing matches, nothing changes.
            foreach (var row in db.Set<T>().Where(filter).ToList())
                change(row);
            db.SaveChanges();
        }

        /// <summary>A role made with RoleManager.AddRoleAsync as the admin; returns its id.</summary>
        public static async Task<int> Role(AppFixture app, params int[] permissions)
        {
            var name = Unique("role-");
            using var scope = app.Scope();
            // The role is created under the admin's id with status 1. The result is only checked
            // for success; the new id is then found by the role's unique name.
            var result = await app.Get<IRoleManager>(scope).AddRoleAsync(new AddRoleRequest { name = name, status = 1, permissions = permissions.ToList() }, AdminId(), AppFixture.Request());
            Assert.True(result.success, result.message);
            return Row<OperationClaim>(o => o.OC_Name == name).OC_ID;
        }

        /// <summary>A user with one role made with UserManager.AddUserAsync as the admin.</summary>
        public static async Task<User> User(AppFixture app, int role, List<int> pages = null)
        {
            var email = Unique("user-") + "@test.local";
            using var scope = app.Scope();
            // CategoryPageIds may be null. J1 passes pages 5 and 7 and later expects them back as
            // Pages claims.
            var result = await app.Get<IUserManager>(scope).AddUserAsync(new UserAddRequest
            {
                Email = email, Firstname = "Test", Lastname = "User", Password = Password, RepeatPassword = Password, Role = role, CategoryPageIds = pages
            }, AdminId(), AppFixture.Request());
            Assert.True(result.success, result.message);
            // The row is read back after the add, so values the program sets itself, such as
            // USR_TokenVersion, are the stored ones.
            return Row<User>(u => u.USR_Email == email);
        }

        public static int LastLogId()
        {
            using var db = new DashboardContext();
            // Casting to int? lets Max return null on an empty table, which becomes 0, so a mark
            // can be taken even before any log exists.
            return db.LOG_LOG.Max(l => (int?)l.LOG_ID) ?? 0;
        }

        /// <summary>Audit rows written after <paramref name="after"/> for this table and action.</summary>
        public static List<Log> Logs(int after, string table, string action = null) =>
            Rows<Log>(l => l.LOG_ID > after).Where(l => Value(l)["tableName"].ToString() == table && (action == null || Value(l)["recordType"].ToString() == action)).ToList();

        /// <summary>The audit row's LOG_Value: tableName, recordType, recordID, status.</summary>
        public static JObject Value(Log log) => JObject.Parse(log.LOG_Value);

        /// <summary>
        /// Turns a result's data object into a JToken so that a field such as plainKey can be read
        /// by name.
        /// </summary>
        public static JToken Json(object data) => JToken.FromObject(data);
    }

    [Collection("app")]
    public class AuthJobTests
    {
        private readonly AppFixture _app;
        public AuthJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// The password defaults to Make.Password, the starting password of every Make.User
        /// account.
        /// </summary>
        private static UserForLoginDto Login(string email, string password = Make.Password) => new() { Email = email, Password = password };

        /// <summary>
        /// Claims are read by validating the token with the program's own ITokenHelper, so the
        /// checks pass through the same validation the program uses.
        /// </summary>
        private static List<Claim> Claims(IServiceScope scope, AppFixture app, string token) =>
            app.Get<ITokenHelper>(scope).ValidateToken(token).Claims.ToList();

        [Fact]
        public async Task J1_LoginAsync_signs_in_the_admin_and_a_created_user_and_audits_refusals()
        {
            // The role has permission codes 2 and 3 and the user has pages 5 and 7. Later
            // assertions expect Permissions as a single comma-joined claim, "2,3", but Pages as
            // one claim per page.
            var role = await Make.Role(_app, 2, 3);
            var user = await Make.User(_app, role, new List<int> { 5, 7 });
            // The mark is taken after setup, so the audit rows from creating the role and the user
            // are not counted below.
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);

            var admin = await auth.LoginAsync(Login(Seed.AdminEmail, Seed.AdminPassword), AppFixture.Request());
            var mine = await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request());

            Assert.True(admin.success, admin.message);
            Assert.True(mine.success, mine.message);
            var claims = Claims(scope, _app, mine.data.Token);
            Assert.Equal(user.USR_ID.ToString(), claims.Single(c => c.Type == "id").Value);
            Assert.Equal(user.USR_Email, claims.Single(c => c.Type == "email").Value);
            Assert.Equal("2,3", claims.Single(c => c.Type == "Permissions").Value);
            Assert.Equal(new[] { "5", "7" }, claims.Where(c => c.Type == "Pages").Select(c => c.Value));
            var row = Make.Row<User>(u => u.USR_ID == user.USR_ID);
            // Only a hash of the refresh token is stored. The test hashes the returned token with
            // the same GenericHelper.Hash to compare them.
            Assert.Equal(GenericHelper.Hash(mine.data.RefreshYoken), row.USR_RefreshTokenHash);
            // The expiry must be more than six days away.
            Assert.True(row.USR_RefreshTokenExpiry > DateTime.UtcNow.AddDays(6));
            Assert.Equal("127.0.0.1", row.USR_LastLoginIP);

            var wrongPassword = await auth.LoginAsync(Login(user.USR_Email, "Wrong0rd!"), AppFixture.Request());
            var unknownMail = await auth.LoginAsync(Login("nobody-" + user.USR_Email), AppFixture.Request());

            // The two refusals carry different messages: one for a known email with the wrong
            // password, one for an email that is not found.
            Assert.Equal((false, "Kullanıcı adı veya şifre yanlış"), (wrongPassword.success, wrongPassword.message));
            Assert.Equal((false, "Kullanıcı bulunamadı"), (unknownMail.success, unknownMail.message));
            var logs = Make.Logs(mark, "USR_USER", "LOGIN");
            // The two Info rows are the two successful logins. The Error rows have no user id, and
            // their LOG_OldValue is a JSON string holding the refusal message, listed in the order
            // the refusals were made.
            Assert.Equal(2, logs.Count(l => l.LOG_Type == (int)LogType.Info));
            Assert.Equal(new[] { "Kullanıcı adı veya şifre yanlış", "Kullanıcı bulunamadı" },
                logs.Where(l => l.LOG_Type == (int)LogType.Error && l.LOG_UserID == null).Select(l => (string)JToken.Parse(l.LOG_OldValue)));
        }

        [Fact]
        public async Task J2_LoginWithApiKeyAsync_signs_in_the_owner_and_refuses_bad_revoked_expired_and_passive_keys()
        {
            // Both owners get a role with only permission 12. The second user is made passive
            // later, after its key has been issued.
            var owner = await Make.User(_app, await Make.Role(_app, 12));
            var passive = await Make.User(_app, await Make.Role(_app, 12));
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);
            var keys = _app.Get<IApiKeyService>(scope);
            // Issues a key with API permissions 1 and 2 and reads plainKey from the result data;
            // expiresAt defaults to null.
            string Issue(int userId, DateTime? expiresAt = null) =>
                (string)Make.Json(keys.Issue(userId, Make.Unique("key-"), new[] { 1, 2 }, expiresAt).data)["plainKey"];
            // Returns only the message, so each refusal below can be matched to its text.
            async Task<string> Refusal(string key) => (await auth.LoginWithApiKeyAsync(key, AppFixture.Request())).message;

            var key = Issue(owner.USR_ID, DateTime.UtcNow.AddDays(1));
            var result = await auth.LoginWithApiKeyAsync(key, AppFixture.Request());

            Assert.True(result.success, result.message);
            // Unlike LoginAsync, API-key login hands back no refresh token.
            Assert.Null(result.data.RefreshYoken);
            var claims = Claims(scope, _app, result.data.Token);
            Assert.Equal(owner.USR_ID.ToString(), claims.Single(c => c.Type == "id").Value);
            Assert.Equal("12", claims.Single(c => c.Type == "Permissions").Value);
            // The key's own permissions arrive as one ApiKeyPermissions claim each, while the
            // owner's role permission 12 sits in Permissions.
            Assert.Equal(new[] { "1", "2" }, claims.Where(c => c.Type == "ApiKeyPermissions").Select(c => c.Value));
            // The prefix is the first two '_'-separated parts of the key, so a key a_b_c gives
            // a_b. It is matched against API_Prefix to confirm that the login set API_LastUsedAt.
            var prefix = string.Join("_", key.Split('_').Take(2));
            Assert.NotNull(Make.Row<ApiKey>(k => k.API_Prefix == prefix).API_LastUsedAt);

            var revoked = Issue(owner.USR_ID);
            // The key is revoked directly in the table by setting API_Status to 0, finding it by
            // its hash.
            Make.Set<ApiKey>(k => k.API_KeyHash == GenericHelper.Hash(revoked), k => k.API_Status = 0);
            var passiveKey = Issue(passive.USR_ID);
            // The owner is made passive only after the key was issued.
            Make.Set<User>(u => u.USR_ID == passive.USR_ID, u => u.USR_Status = -1);

            // These three share one message but are logged with different reasons: a value that
            // lacks the key's shape, a well-formed key whose prefix is not stored, and a real key
            // with an extra character whose hash does not match.
            Assert.Equal("Geçersiz API key", await Refusal("not-a-key"));
            Assert.Equal("Geçersiz API key", await Refusal("dyno_000000_unknown"));
            Assert.Equal("Geçersiz API key", await Refusal(key + "x"));
            Assert.Equal("API key iptal edilmiş", await Refusal(revoked));
            // This key is issued with an expiry one minute in the past.
            Assert.Equal("API key süresi dolmuş", await Refusal(Issue(owner.USR_ID, DateTime.UtcNow.AddMinutes(-1))));
            Assert.Equal("API key sahibi pasif/silinmiş", await Refusal(passiveKey));
            var logs = Make.Logs(mark, "API_APIKEY", "MCP_LOGIN");
            // The Error rows after the mark are exactly these three reasons in this order. The
            // revoked, expired and passive refusals add no Error row under this table and action.
            Assert.Equal(new[] { "format", "notfound", "hash" },
                logs.Where(l => l.LOG_Type == (int)LogType.Error).Select(l => (string)JToken.Parse(l.LOG_OldValue)));
        }

        [Fact]
        public async Task J3_RefreshToken_issues_an_access_token_and_rotates_the_refresh_token()
        {
            var user = await Make.User(_app, await Make.Role(_app, 1));
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);
            // The starting refresh token comes from an ordinary password login.
            var first = (await _app.Get<IAuthManager>(scope).LoginAsync(Login(user.USR_Email), AppFixture.Request())).data.RefreshYoken;

            // The new access token comes back in data, and the rotated refresh token comes back
            // through the out parameter.
            var result = users.RefreshToken(first, out var second);

            Assert.True(result.success, result.message);
            Assert.Equal(user.USR_ID.ToString(), Claims(scope, _app, result.data).Single(c => c.Type == "id").Value);
            Assert.NotEqual(first, second);
            // Only the newest refresh token's hash is stored, which is why the first token is
            // refused next.
            Assert.Equal(GenericHelper.Hash(second), Make.Row<User>(u => u.USR_ID == user.USR_ID).USR_RefreshTokenHash);

            var reused = users.RefreshToken(first, out var none);
            // On refusal the out value is null.
            Assert.Equal((false, "Unauthorized", null), (reused.success, reused.message, none));
            // Moving the expiry one minute into the past makes even the current refresh token
            // fail.
            Make.Set<User>(u => u.USR_ID == user.USR_ID, u => u.USR_RefreshTokenExpiry = DateTime.UtcNow.AddMinutes(-1));
            Assert.Equal("Unauthorized", users.RefreshToken(second, out _).message);
        }

        [Fact]
        public async Task J4_ChangePasswordAsync_replaces_the_password_and_the_old_one_stops_working()
        {
            var user = await Make.User(_app, await Make.Role(_app, 1));
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);
            var token = (await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).data.Token;

            // The caller is identified from the bearer token in the request; the body carries only
            // the passwords.
            var result = await auth.ChangePasswordAsync(new ChangePasswordRequest { oldPass = Make.Password, newPass = "N3w-Pass!", newPassAgain = "N3w-Pass!" }, AppFixture.Request(token));

            Assert.True(result.success, result.message);
            var row = Make.Row<User>(u => u.USR_ID == user.USR_ID);
            // The token version goes up by one, and the new refresh token that comes back is the
            // one whose hash is stored.
            Assert.Equal(user.USR_TokenVersion + 1, row.USR_TokenVersion);
            Assert.Equal(GenericHelper.Hash(result.data.RefreshYoken), row.USR_RefreshTokenHash);
            // After the change, the old password fails and the new one works.
            Assert.False((await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).success);
            Assert.True((await auth.LoginAsync(Login(user.USR_Email, "N3w-Pass!"), AppFixture.Request())).success);
            // Logs(0, ...) scans every audit row, so the user id picks out this test's single
            // PasswordChange row.
            Assert.Single(Make.Logs(0, "USR_USER", "CHANGE_PASSWORD"), l => l.LOG_UserID == user.USR_ID.ToString() && l.LOG_Type == (int)LogType.PasswordChange);
        }

        /// <summary>
        /// Each row breaks one check and keeps the other inputs valid, so the message names that
        /// check. The rows cover no token, a token for an id with no user row, the wrong current
        /// password, mismatched new passwords, too short, no lower case, no upper case and no
        /// special character.
        /// </summary>
        [Theory]
        [InlineData(null, Make.Password, "Abcdefg!", "Abcdefg!", "Kullanıcı doğrulanamadı")]
        [InlineData("unknown", Make.Password, "Abcdefg!", "Abcdefg!", "Kullanıcı bulunamadı")]
        [InlineData("user", "Wrong0rd!", "Abcdefg!", "Abcdefg!", "Mevcut şifre hatalı")]
        [InlineData("user", Make.Password, "Abcdefg!", "Abcdefg?", "Yeni şifreler eşleşmiyor")]
        [InlineData("user", Make.Password, "Abcde!", "Abcde!", "Şifre en az 8 karakter olmalıdır")]
        [InlineData("user", Make.Password, "ABCDEFG!", "ABCDEFG!", "Şifre en az 1 küçük harf içermelidir")]
        [InlineData("user", Make.Password, "abcdefg!", "abcdefg!", "Şifre en az 1 büyük harf içermelidir")]
        [InlineData("user", Make.Password, "Abcdefg1", "Abcdefg1", "Şifre en az 1 özel karakter içermelidir")]
        public async Task J4_ChangePasswordAsync_refuses_in_order_of_its_checks_and_keeps_the_password(string caller, string oldPass, string newPass, string again, string message)
        {
            var user = await Make.User(_app, await Make.Role(_app, 1));
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);
            // "user" signs in for a real token. "unknown" signs a token for id int.MaxValue, which
            // has no user row, with empty claim lists. Any other value sends no Authorization
            // header.
            var token = caller switch
            {
                "user" => (await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).data.Token,
                "unknown" => _app.Get<ITokenHelper>(scope).CreateToken(new User { USR_ID = int.MaxValue, USR_Email = "gone@test.local" }, new(), new(), new()).Token,
                _ => null
            };

            var result = await auth.ChangePasswordAsync(new ChangePasswordRequest { oldPass = oldPass, newPass = newPass, newPassAgain = again }, AppFixture.Request(token));

            Assert.Equal((false, message), (result.success, result.message));
            // After every refusal the original password still signs in.
            Assert.True((await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).success);
        }

        [Fact]
        public async Task J5_LogoutAsync_clears_the_refresh_token_and_refuses_a_caller_without_a_valid_token()
        {
            var user = await Make.User(_app, await Make.Role(_app, 1));
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);
            var login = (await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).data;
            // The version is read after login, because logout is expected to add one to it.
            var version = Make.Row<User>(u => u.USR_ID == user.USR_ID).USR_TokenVersion;

            var result = await auth.LogoutAsync(AppFixture.Request(login.Token));

            Assert.True(result.success && result.data, result.message);
            var row = Make.Row<User>(u => u.USR_ID == user.USR_ID);
            // Logout clears the refresh token's hash, expiry and creation time and raises the
            // token version, so the refresh token from this login no longer works.
            Assert.Equal((null, null, null, version + 1), (row.USR_RefreshTokenHash, row.USR_RefreshTokenExpiry, row.USR_RefreshTokenCreated, row.USR_TokenVersion));
            Assert.False(_app.Get<IUserManager>(scope).RefreshToken(login.RefreshYoken, out _).success);
            Assert.Single(Make.Logs(0, "USR_USER", "LOGOUT"), l => l.LOG_UserID == user.USR_ID.ToString());

            // A missing header and a token with an extra character both give the same message.
            Assert.Equal("Kullanıcı doğrulanamadı", (await auth.LogoutAsync(AppFixture.Request())).message);
            Assert.Equal("Kullanıcı doğrulanamadı", (await auth.LogoutAsync(AppFixture.Request(login.Token + "x"))).message);
        }

        [Fact]
        public async Task J6_token_readers_identify_the_caller_of_a_token_from_LoginAsync()
        {
            var role = await Make.Role(_app, 4, 9);
            var user = await Make.User(_app, role);
            using var scope = _app.Scope();
            var auth = _app.Get<IAuthManager>(scope);
            var token = (await auth.LoginAsync(Login(user.USR_Email), AppFixture.Request())).data.Token;

            var id = await auth.GetUserIdFromTokenAsync(AppFixture.Request(token));
            var permissions = await auth.GetUserPermissionsFromTokenAsync(AppFixture.Request(token));
            // MeAsync takes the token as an argument rather than from the request header.
            var me = await auth.MeAsync(token, AppFixture.Request());
            var adminMe = await auth.MeAsync(await _app.Token(), AppFixture.Request());
            var jwt = await _app.Get<IUserFromJwtTokenService>(scope).GetUserByIdFromTokenAsync(AppFixture.Request(token));

            Assert.Equal((true, user.USR_ID), (id.success, id.data));
            Assert.Equal(new[] { 4, 9 }, permissions.data);
            // SiteAccess is the JSON array text of the role's permission codes, here "[4,9]", and
            // Claims lists the user's single role.
            Assert.Equal((user.USR_Email, "[4,9]"), (me.data.Email, me.data.SiteAccess));
            Assert.Equal(role, Assert.Single(me.data.Claims).Id);
            // For the seeded admin, SiteAccess holds every id from
            // GenericHelper.GetUserPermissions, in that order.
            Assert.Equal(GenericHelper.GetUserPermissions().Select(p => p.Id), JsonConvert.DeserializeObject<List<int>>(adminMe.data.SiteAccess));
            Assert.Equal((true, user.USR_Email, user.USR_ID.ToString()), (jwt.status, jwt.email, jwt.id));

            Assert.False((await auth.GetUserIdFromTokenAsync(AppFixture.Request(token + "x"))).success);
            // Without a token, the permission list is empty rather than null.
            Assert.Empty((await auth.GetUserPermissionsFromTokenAsync(AppFixture.Request())).data);
            Assert.Null((await auth.MeAsync("not-a-token", AppFixture.Request())).data);
            // A USR_Status of -2 makes MeAsync fail even though the token is still validly signed,
            // so MeAsync checks the stored user as well as the token.
            Make.Set<User>(u => u.USR_ID == user.USR_ID, u => u.USR_Status = -2);
            Assert.False((await auth.MeAsync(token, AppFixture.Request())).success);
            Assert.False((await _app.Get<IUserFromJwtTokenService>(scope).GetUserByIdFromTokenAsync(AppFixture.Request())).status);
        }

        [Fact]
        public async Task J7_AuthorizeAsync_passes_a_permission_policy_only_for_a_token_holding_that_code()
        {
            var user = await Make.User(_app, await Make.Role(_app, 2, 3));
            using var scope = _app.Scope();
            var token = (await _app.Get<IAuthManager>(scope).LoginAsync(Login(user.USR_Email), AppFixture.Request())).data.Token;
            var principal = _app.Get<ITokenHelper>(scope).ValidateToken(token);
            var authorization = _app.Get<IAuthorizationService>(scope);
            async Task<bool> Passes(ClaimsPrincipal who, string policy) => (await authorization.AuthorizeAsync(who, policy)).Succeeded;

            // Policy names are "Permissions:" followed by a permission name. With codes 2 and 3
            // the token passes Page.Manage and Component.Manage but not User.Manage.
            Assert.True(await Passes(principal, "Permissions:Page.Manage"));
            Assert.True(await Passes(principal, "Permissions:Component.Manage"));
            Assert.False(await Passes(principal, "Permissions:User.Manage"));
            // An unknown permission name fails rather than throwing, and so does a principal with
            // no claims.
            Assert.False(await Passes(principal, "Permissions:No.Such"));
            Assert.False(await Passes(new ClaimsPrincipal(new ClaimsIdentity()), "Permissions:Page.Manage"));
            // A name without the "Permissions:" prefix does not resolve to any policy, and
            // AuthorizeAsync throws InvalidOperationException for a policy it cannot find.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Passes(principal, "Page.Manage"));
        }

        [Fact]
        public void J8_Control_verifies_a_captcha_token_against_siteverify_with_the_configured_secret()
        {
            using var scope = _app.Scope();
            var captcha = _app.Get<ICaptchaManager>(scope);

            // Each token goes to the StandIn siteverify path with the secret taken from
            // StandInSettings, and the reply marks it successful.
            foreach (var token in new[] { "captcha-token-1", "captcha-token-2" })
            {
                var result = captcha.Control(token);
                Assert.True(result.success && result.data.Success);
            }
            // Refused before any request: no reply in data.
            foreach (var token in new[] { " ", new string('a', 4001) })
            {
                var refused = captcha.Control(token);
                Assert.Equal((false, null), (refused.success, refused.data));
            }

            // WithWebHostBuilder builds a second application host with the same settings except
            // the secret. The StandIn reply then carries the error code invalid-input-secret and
            // success is false.
            using var wrongSecret = _app.Factory.WithWebHostBuilder(b => b.UseSetting("GoogleCaptcha:SecretKey", "wrong-secret"));
            using (var wrongScope = wrongSecret.Services.CreateScope())
            {
                var refused = wrongScope.ServiceProvider.GetRequiredService<ICaptchaManager>().Control("captcha-token-1");
                Assert.False(refused.success);
                Assert.Equal(new[] { "invalid-input-secret" }, refused.data.ErrorCodes);
            }

            // With Check false no request goes out: the verify address points nowhere.
            using var unchecked_ = _app.Factory.WithWebHostBuilder(b => b
                .UseSetting("GoogleCaptcha:Check", "false")
                .UseSetting("GoogleCaptcha:VerifyUrl", "http://127.0.0.1:1/siteverify"));
            using var uncheckedScope = unchecked_.Services.CreateScope();
            // An empty token passes here with no reply in data.
            var passed = uncheckedScope.ServiceProvider.GetRequiredService<ICaptchaManager>().Control("");
            Assert.Equal((true, null), (passed.success, passed.data));
        }
    }
}
