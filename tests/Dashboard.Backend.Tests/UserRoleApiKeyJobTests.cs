/*
 * Exercises the user, role and API key managers end to end against the app fixture's database.
 * Each test seeds its own rows through Make, resolves a manager from a fresh scope, calls it, and
 * then reads rows back directly to check what was stored. Requester ids decide what a call may do:
 * Make.AdminId() acts as admin, and int.MaxValue is an id matched by no row. Audit writes are
 * checked by taking Make.LastLogId() before the calls under test and then querying Make.Logs from
 * that mark by table and record type.
 */
using Dashboard.Backend.BLL.DTO.ApiKey;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.DTO.Response.RolePermission;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.DTO.ApiKey;
using Dashboard.Backend.DAL.Entity;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Shares one AppFixture instance, and so one database, with every other class in the "app"
    /// collection, and xUnit runs the tests of one collection one at a time.
    /// </summary>
    [Collection("app")]
    public class UserRoleApiKeyJobTests
    {
        private readonly AppFixture _app;
        public UserRoleApiKeyJobTests(AppFixture app) => _app = app;

        /// <summary>
        /// Returns the role ids a user holds, read straight from the claim rows and sorted so
        /// comparisons do not depend on insertion order.
        /// </summary>
        private static int[] RoleIdsOf(int userId) => Make.Rows<UserOperationClaim>(u => u.UOC_UserID == userId).Select(u => u.UOC_OperationClaimID).OrderBy(i => i).ToArray();

        /// <summary>
        /// Returns the sorted permission ids attached to a role, read directly from the role
        /// permission rows.
        /// </summary>
        private static int[] PermissionsOf(int roleId) => Make.Rows<RolePermission>(p => p.ROLE_RoleId == roleId).Select(p => p.ROLE_PermissionId).OrderBy(i => i).ToArray();

        // ---- users ----

        [Fact]
        public async Task J9_GetList_and_GetUserByIdAsync_show_admins_everyone_and_others_only_themselves()
        {
            var role = await Make.Role(_app, 1);
            // Pages 3 and 4 are stored as the text "[3,4]". The list returns this text unparsed,
            // while the detail call returns it as a list of ints.
            var user = await Make.User(_app, role, new List<int> { 3, 4 });
            var other = await Make.User(_app, role);
            var deleted = await Make.User(_app, role);
            // Status -2 marks a soft-deleted user, which the admin list below must leave out.
            Make.Set<User>(u => u.USR_ID == deleted.USR_ID, u => u.USR_Status = -2);
            var admin = Make.AdminId();
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);

            var all = users.GetList(admin).data;
            var own = users.GetList(user.USR_ID).data;
            var detail = (await users.GetUserByIdAsync(user.USR_ID, admin)).data;
            // A non-admin asking for another user's detail gets its own record back rather than an
            // error, as the assertion on redirected.id shows.
            var redirected = (await users.GetUserByIdAsync(other.USR_ID, user.USR_ID)).data;

            var listed = Assert.Single(all, u => u.Id == user.USR_ID);
            Assert.Equal((user.USR_Email, "Test", "User", 1, "[3,4]"), (listed.Email, listed.Name, listed.Surname, listed.Status, listed.Pages));
            Assert.Equal(new[] { (role, 1) }, listed.Claims.Select(c => (c.Id, c.Status)));
            Assert.Contains(all, u => u.Id == other.USR_ID);
            Assert.DoesNotContain(all, u => u.Id == deleted.USR_ID);
            Assert.Equal(user.USR_ID, Assert.Single(own).Id);
            Assert.Equal((user.USR_ID, user.USR_Email), (detail.id, detail.Email));
            Assert.Equal(new[] { 3, 4 }, detail.Pages);
            Assert.Equal(role, Assert.Single(detail.Claims).Id);
            Assert.Equal(user.USR_ID, redirected.id);
            // Pages written as bare "5,6" without brackets must still parse, so the detail reader
            // accepts both forms.
            Make.Set<User>(u => u.USR_ID == other.USR_ID, u => u.USR_Pages = "5,6");
            Assert.Equal(new[] { 5, 6 }, (await users.GetUserByIdAsync(other.USR_ID, admin)).data.Pages);

            // An unknown requester and an unknown target produce different messages, and both come
            // back in message rather than as exceptions.
            Assert.Equal("Kullanıcı veritabanında bulunamadı", users.GetList(int.MaxValue).message);
            Assert.Equal("Kullanıcı veritabanında bulunamadı", (await users.GetUserByIdAsync(user.USR_ID, int.MaxValue)).message);
            Assert.Equal("Kullanıcı bulunamadı", (await users.GetUserByIdAsync(int.MaxValue, admin)).message);
        }

        [Fact]
        public async Task J10_AddUserAsync_creates_users_with_a_role_and_a_non_admin_only_with_a_role_it_holds()
        {
            // The staff user holds only held, so staff may assign held but not notHeld, while the
            // admin may assign either.
            var held = await Make.Role(_app, 1);
            var notHeld = await Make.Role(_app, 2);
            var staff = await Make.User(_app, held);
            // Taken before any add, so the Make.Logs query at the end starts from this point.
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);
            // Sends a fixed request with pages 8 and 9 and returns only the success flag and
            // message for compact assertions.
            async Task<(bool, string)> Add(int requester, int role, string email)
            {
                var result = await users.AddUserAsync(new UserAddRequest
                {
                    Email = email, Firstname = "New", Lastname = "Staff", Password = "Abcdef1!", RepeatPassword = "Abcdef1!", Role = role, CategoryPageIds = new List<int> { 8, 9 }
                }, requester, AppFixture.Request());
                return (result.success, result.message);
            }
            // Unique emails keep the rows looked up by email apart from those of any other test.
            var byAdmin = Make.Unique("by-admin-") + "@test.local";
            var byStaff = Make.Unique("by-staff-") + "@test.local";
            var refused = Make.Unique("refused-") + "@test.local";

            Assert.Equal((true, "Kullanıcı başarıyla eklendi"), await Add(Make.AdminId(), notHeld, byAdmin));
            Assert.Equal((true, "Kullanıcı başarıyla eklendi"), await Add(staff.USR_ID, held, byStaff));
            Assert.Equal((false, "Kullanıcıya sahip olmadığınız bir rol atanamaz."), await Add(staff.USR_ID, notHeld, refused));

            var row = Make.Row<User>(u => u.USR_Email == byAdmin);
            // Category page ids 8 and 9 are stored as the text "[8,9]", and a new user starts with
            // status 1.
            Assert.Equal((1, "[8,9]"), (row.USR_Status, row.USR_Pages));
            Assert.Equal(new[] { notHeld }, RoleIdsOf(row.USR_ID));
            Assert.Equal(new[] { held }, RoleIdsOf(Make.Row<User>(u => u.USR_Email == byStaff).USR_ID));
            Assert.Null(Make.Row<User>(u => u.USR_Email == refused));
            // Only the two accepted adds are audited, each as an Authorization log on USR_USER.
            // The refused add writes none.
            Assert.Equal(2, Make.Logs(mark, "USR_USER", "ADD").Count(l => l.LOG_Type == (int)LogType.Authorization));
        }

        /// <summary>
        /// A requester of 0 means the admin id, filled in at run time because attribute arguments
        /// must be constants. The rows cover an unknown requester, a blank password, a mismatched
        /// repeat, no digit in "Abcdefg!", only seven characters in "Abcde1!", and a space inside
        /// "Abcdef1 !".
        /// </summary>
        [Theory]
        [InlineData(int.MaxValue, "Abcdef1!", "Abcdef1!", "İstek yapan kullanıcı veritabanında bulunamadı")]
        [InlineData(0, " ", " ", "Şifre boş olamaz")]
        [InlineData(0, "Abcdef1!", "Abcdef1?", "Girilen şifreler eşleşmemektedir.")]
        [InlineData(0, "Abcdefg!", "Abcdefg!", "Şifre en az 8 karakter içermeli, en az bir büyük harf, bir küçük harf, bir rakam ve bir özel karakter içermelidir.")]
        [InlineData(0, "Abcde1!", "Abcde1!", "Şifre en az 8 karakter içermeli, en az bir büyük harf, bir küçük harf, bir rakam ve bir özel karakter içermelidir.")]
        [InlineData(0, "Abcdef1 !", "Abcdef1 !", "Şifre en az 8 karakter içermeli, en az bir büyük harf, bir küçük harf, bir rakam ve bir özel karakter içermelidir.")]
        public async Task J10_AddUserAsync_refuses_an_unknown_requester_and_passwords_off_its_rules(int requester, string password, string again, string message)
        {
            var email = Make.Unique("bad-") + "@test.local";
            using var scope = _app.Scope();

            var result = await _app.Get<IUserManager>(scope).AddUserAsync(new UserAddRequest
            {
                Email = email, Firstname = "No", Lastname = "Body", Password = password, RepeatPassword = again, Role = 2
            }, requester == 0 ? Make.AdminId() : requester, AppFixture.Request());

            Assert.Equal((false, message), (result.success, result.message));
            // A refused add must leave no user row behind.
            Assert.Null(Make.Row<User>(u => u.USR_Email == email));
        }

        /// <summary>
        /// Builds an edit request that renames the user to "Edited Name", keeps its status and
        /// publish flag, and asks for exactly the given role ids.
        /// </summary>
        private static UserDetailDto Edit(User user, params int[] roles) => new()
        {
            id = user.USR_ID, Email = user.USR_Email, Firstname = "Edited", Lastname = "Name", Status = user.USR_Status, UsePublish = user.USR_UsePublish,
            Claims = roles.Select(r => new ClaimDto { Id = r }).ToList()
        };

        [Fact]
        public async Task J11_EditUserAsync_lets_an_admin_change_everything_and_a_non_admin_only_its_own_profile()
        {
            var first = await Make.Role(_app, 1);
            var second = await Make.Role(_app, 2);
            var third = await Make.Role(_app, 3);
            var user = await Make.User(_app, first);
            var staff = await Make.User(_app, first);
            var admin = Make.AdminId();
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);
            // The admin edit changes status, publish flag, pages, site access and password,
            // checking the current password against Make.Password, and replaces the roles with
            // second and third.
            var change = Edit(user, second, third);
            (change.Status, change.UsePublish, change.Pages, change.Access) = (0, true, new List<int> { 1, 2 }, new List<int> { 6 });
            (change.Password, change.RepeatPassword, change.CurrentPassword) = ("N3w-Pass!", "N3w-Pass!", Make.Password);

            var byAdmin = await users.EditUserAsync(change, admin, AppFixture.Request());
            // The self-edit also asks for status 0 and page 9. A non-admin's change to these
            // fields is dropped while the name is saved, so status stays 1 and pages stay null.
            var self = Edit(staff, first);
            (self.Status, self.Pages) = (0, new List<int> { 9 });
            var bySelf = await users.EditUserAsync(self, staff.USR_ID, AppFixture.Request());

            Assert.True(byAdmin.success, byAdmin.message);
            var row = Make.Row<User>(u => u.USR_ID == user.USR_ID);
            Assert.Equal(("Edited", 0, true, "[1,2]", "[6]"), (row.USR_FirstName, row.USR_Status, row.USR_UsePublish, row.USR_Pages, row.USR_SiteAccess));
            // The stored hash and salt must now verify the new password.
            Assert.True(HashingHelper.VerifyPasswordHash("N3w-Pass!", row.USR_PasswordHash, row.USR_PasswordSalt));
            Assert.Equal(new[] { second, third }, RoleIdsOf(user.USR_ID));
            Assert.True(bySelf.success, bySelf.message);
            var own = Make.Row<User>(u => u.USR_ID == staff.USR_ID);
            Assert.Equal(("Edited", 1, null), (own.USR_FirstName, own.USR_Status, own.USR_Pages));
            // Each successful edit writes one EDIT log.
            Assert.Equal(2, Make.Logs(mark, "USR_USER", "EDIT").Count);

            // Staff editing another user is refused. Staff asking for first plus second while
            // holding only first is refused as a role change, even on its own profile.
            Assert.Equal("Admin olmayan kullanıcı sadece kendi bilgilerini güncelleyebilir.", (await users.EditUserAsync(Edit(user, second), staff.USR_ID, AppFixture.Request())).message);
            Assert.Equal("Rol değişikliğini yalnızca admin yapabilir.", (await users.EditUserAsync(Edit(staff, first, second), staff.USR_ID, AppFixture.Request())).message);
            Assert.Equal("İstek yapan kullanıcı veritabanında bulunamadı", (await users.EditUserAsync(Edit(user, second), int.MaxValue, AppFixture.Request())).message);
            // An admin requester with a target id that no row has reaches the missing-target
            // branch.
            var gone = Edit(user, second);
            gone.id = int.MaxValue;
            Assert.Equal("Güncellenecek kullanıcı veritabanında bulunamadı", (await users.EditUserAsync(gone, admin, AppFixture.Request())).message);
        }

        /// <summary>
        /// Make.Password is usable in InlineData, so it is a constant. The rows cover a mismatched
        /// repeat, a wrong current password, no special character in "Abcdefgh", and only four
        /// characters in "Abc!".
        /// </summary>
        [Theory]
        [InlineData("Abcdefg!", "Abcdefg?", Make.Password, "Girilen şifreler eşleşmiyor.")]
        [InlineData("Abcdefg!", "Abcdefg!", "Wrong0rd!", "Girilen mevcut şifre yanlış.")]
        [InlineData("Abcdefgh", "Abcdefgh", Make.Password, "Şifre en az 8 karakter uzunluğunda olmalı, en az bir büyük harf, bir küçük harf ve bir özel karakter içermelidir.")]
        [InlineData("Abc!", "Abc!", Make.Password, "Şifre en az 8 karakter uzunluğunda olmalı, en az bir büyük harf, bir küçük harf ve bir özel karakter içermelidir.")]
        public async Task J11_EditUserAsync_refuses_a_new_password_off_its_rules_and_keeps_the_old(string password, string again, string current, string message)
        {
            var role = await Make.Role(_app, 1);
            var user = await Make.User(_app, role);
            using var scope = _app.Scope();
            var edit = Edit(user, role);
            (edit.Password, edit.RepeatPassword, edit.CurrentPassword) = (password, again, current);

            var result = await _app.Get<IUserManager>(scope).EditUserAsync(edit, user.USR_ID, AppFixture.Request());

            Assert.Equal((false, message), (result.success, result.message));
            var row = Make.Row<User>(u => u.USR_ID == user.USR_ID);
            // A refused password rejects the whole edit: the name stays "Test" and the old
            // password still verifies.
            Assert.Equal("Test", row.USR_FirstName);
            Assert.True(HashingHelper.VerifyPasswordHash(Make.Password, row.USR_PasswordHash, row.USR_PasswordSalt));
        }

        [Fact]
        public async Task J12_DeleteUserAsync_soft_deletes_and_refuses_self_unknown_and_a_non_admin_deleting_an_admin()
        {
            var role = await Make.Role(_app, 1);
            var staff = await Make.User(_app, role);
            var byAdmin = await Make.User(_app, role);
            var byStaff = await Make.User(_app, role);
            var admin = Make.AdminId();
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);
            async Task<(bool, string)> Delete(int id, int requester)
            {
                var result = await users.DeleteUserAsync(id, requester, AppFixture.Request());
                return (result.success, result.message);
            }

            Assert.Equal((true, "Kullanıcı başarıyla silindi"), await Delete(byAdmin.USR_ID, admin));
            // A non-admin may delete another non-admin user.
            Assert.Equal((true, "Kullanıcı başarıyla silindi"), await Delete(byStaff.USR_ID, staff.USR_ID));
            // Deletion is soft: the row stays, with status -2.
            Assert.Equal(-2, Make.Row<User>(u => u.USR_ID == byAdmin.USR_ID).USR_Status);
            Assert.Equal(-2, Make.Row<User>(u => u.USR_ID == byStaff.USR_ID).USR_Status);
            // Each DELETE log carries the deleted user's id under recordID, in the order the
            // deletes ran.
            Assert.Equal(new[] { byAdmin.USR_ID, byStaff.USR_ID }, Make.Logs(mark, "USR_USER", "DELETE").Select(l => (int)Make.Value(l)["recordID"]));

            Assert.Equal((false, "Silinecek kullanıcı bulunamadı"), await Delete(int.MaxValue, admin));
            Assert.Equal((false, "Kendi hesabınızı silemezsiniz."), await Delete(staff.USR_ID, staff.USR_ID));
            Assert.Equal((false, "İstek yapan kullanıcı veritabanında bulunamadı"), await Delete(staff.USR_ID, int.MaxValue));
            // Staff deleting the admin is refused, and the admin row keeps status 1.
            Assert.Equal((false, "Admin kullanıcıyı yalnızca admin silebilir."), await Delete(admin, staff.USR_ID));
            Assert.Equal(1, Make.Row<User>(u => u.USR_ID == admin).USR_Status);
        }

        [Fact]
        public async Task J13_GetClaimList_gives_the_admin_every_role_and_a_non_admin_its_own()
        {
            var role = await Make.Role(_app, 1);
            var another = await Make.Role(_app, 2);
            var staff = await Make.User(_app, role);
            using var scope = _app.Scope();
            var users = _app.Get<IUserManager>(scope);

            // The admin receives every role in ascending id order, including seeded roles 1 and 2
            // and both roles created here. Staff receives only the role it holds.
            var forAdmin = users.GetClaimList(Make.AdminId()).data.Select(c => c.Id).ToList();
            var forStaff = users.GetClaimList(staff.USR_ID).data;

            Assert.Equal(forAdmin.OrderBy(i => i), forAdmin);
            Assert.Superset(new HashSet<int> { 1, 2, role, another }, forAdmin.ToHashSet());
            Assert.Equal(new[] { role }, forStaff.Select(c => c.Id));
            Assert.Equal("Kullanıcı veritabanında bulunamadı", users.GetClaimList(int.MaxValue).message);
            // Pointing the staff user's claim at a role id with no row leaves it with a claim but
            // no role. This is reported as a failure with its own message, unlike the unknown-user
            // case.
            Make.Set<UserOperationClaim>(u => u.UOC_UserID == staff.USR_ID, u => u.UOC_OperationClaimID = int.MaxValue);
            var none = users.GetClaimList(staff.USR_ID);
            Assert.Equal((false, "Yetki bulunamadı"), (none.success, none.message));
        }

        // ---- roles ----

        [Fact]
        public async Task J14_GetRolesAsync_GetRoleByIdAsync_and_GetPermissionListAsync_browse_roles_and_the_catalogue()
        {
            // role carries permissions 4 and 5, while bare carries none.
            var role = await Make.Role(_app, 4, 5);
            var bare = await Make.Role(_app);
            using var scope = _app.Scope();
            var roles = _app.Get<IRoleManager>(scope);

            // GetRolesAsync data goes through Make.Json so rows are read by property name. The
            // admin role is listed, but SystemAdmin is hidden.
            var listed = Make.Json((await roles.GetRolesAsync()).data);
            var byId = (RolePermissionResponse)(await roles.GetRoleByIdAsync(role)).data;
            var catalogue = (List<PermissionDto>)(await roles.GetPermissionListAsync()).data;

            Assert.Contains(listed, r => (int)r["id"] == role && (int)r["status"] == 1);
            Assert.Contains(listed, r => (string)r["name"] == "admin");
            Assert.DoesNotContain(listed, r => (string)r["name"] == "SystemAdmin");
            Assert.Equal((role, 1), (byId.id, byId.status));
            Assert.Equal(new[] { 4, 5 }, byId.permissions.Select(p => p.id));
            // The permission catalogue is exactly ids 1 to 14, in order.
            Assert.Equal(Enumerable.Range(1, 14), catalogue.Select(p => p.Id));
            Assert.Equal("Page.Manage", catalogue.Single(p => p.Id == 2).Key);

            var unknown = await roles.GetRoleByIdAsync(int.MaxValue);
            var noPermissions = await roles.GetRoleByIdAsync(bare);
            // Both a missing role and a role without permissions report success with null data, so
            // callers must check data rather than success.
            Assert.Equal((true, "Rol bulunamadı", null), (unknown.success, unknown.message, unknown.data));
            Assert.Equal((true, "Rol izinleri bulunamadı", null), (noPermissions.success, noPermissions.message, noPermissions.data));
        }

        [Fact]
        public async Task J15_AddRoleAsync_stores_the_role_and_its_permissions_and_audits_both()
        {
            var name = Make.Unique("editors-");
            var mark = Make.LastLogId();
            using var scope = _app.Scope();

            var result = await _app.Get<IRoleManager>(scope).AddRoleAsync(new AddRoleRequest { name = name, status = 1, permissions = new List<int> { 2, 3, 6 } }, Make.AdminId(), AppFixture.Request());

            Assert.True(result.success, result.message);
            var role = Make.Row<OperationClaim>(o => o.OC_Name == name);
            Assert.Equal(1, role.OC_Status);
            Assert.Equal(new[] { 2, 3, 6 }, PermissionsOf(role.OC_ID));
            // The role and its permissions are audited separately, on OC_OPERATIONCLAIMS and
            // ROLE_PERMISSIONS, both with the Role log type.
            Assert.Single(Make.Logs(mark, "OC_OPERATIONCLAIMS", "ADD"), l => l.LOG_Type == (int)LogType.Role);
            Assert.Single(Make.Logs(mark, "ROLE_PERMISSIONS", "ADD"), l => l.LOG_Type == (int)LogType.Role);
        }

        /// <summary>
        /// Reserved names are caught regardless of case and surrounding spaces, including the
        /// dotted capital İ spelling. The unchanged row count shows that no role was added.
        /// </summary>
        [Theory]
        [InlineData("", "Rol isim alanı boş olamaz.")]
        [InlineData("admin", "Bu rol adı sisteme ayrılmıştır, kullanılamaz.")]
        [InlineData(" SystemAdmin ", "Bu rol adı sisteme ayrılmıştır, kullanılamaz.")]
        [InlineData("ADMİN", "Bu rol adı sisteme ayrılmıştır, kullanılamaz.")]
        public async Task J15_AddRoleAsync_refuses_an_empty_or_reserved_name_and_stores_nothing(string name, string message)
        {
            var before = Make.Rows<OperationClaim>(o => true).Count;
            using var scope = _app.Scope();

            var result = await _app.Get<IRoleManager>(scope).AddRoleAsync(new AddRoleRequest { name = name, status = 1, permissions = new List<int> { 1 } }, Make.AdminId(), AppFixture.Request());

            Assert.Equal((false, message), (result.success, result.message));
            Assert.Equal(before, Make.Rows<OperationClaim>(o => true).Count);
        }

        [Fact]
        public async Task J15_AddRoleAsync_refuses_an_unknown_permission_and_stores_nothing()
        {
            var name = Make.Unique("unknown-permission-");
            using var scope = _app.Scope();

            // Permission 99 is outside the catalogue, so the whole add fails even though 1 is
            // valid, and no role row is written.
            var result = await _app.Get<IRoleManager>(scope).AddRoleAsync(new AddRoleRequest { name = name, status = 1, permissions = new List<int> { 1, 99 } }, Make.AdminId(), AppFixture.Request());

            Assert.Equal((false, "Tanımsız permission gönderildi"), (result.success, result.message));
            Assert.Null(Make.Row<OperationClaim>(o => o.OC_Name == name));
        }

        [Fact]
        public async Task J16_EditRoleAsync_renames_a_role_and_replaces_its_permissions_and_refuses_protected_edits()
        {
            var role = await Make.Role(_app, 1, 2);
            var name = Make.Unique("renamed-");
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var roles = _app.Get<IRoleManager>(scope);
            // Local helper that always sends status 0 with the admin as requester and returns only
            // the message.
            async Task<string> Edit(int id, string newName, params int[] permissions) =>
                (await roles.EditRoleAsync(new EditRoleRequest { id = id, name = newName, status = 0, permissions = permissions.ToList() }, Make.AdminId(), AppFixture.Request())).message;

            // Permissions are replaced, not merged: 1 and 2 go and only 5 and 6 remain.
            var result = await roles.EditRoleAsync(new EditRoleRequest { id = role, name = name, status = 0, permissions = new List<int> { 5, 6 } }, Make.AdminId(), AppFixture.Request());

            Assert.True(result.success, result.message);
            Assert.Equal((name, 0), (Make.Row<OperationClaim>(o => o.OC_ID == role).OC_Name, Make.Row<OperationClaim>(o => o.OC_ID == role).OC_Status));
            Assert.Equal(new[] { 5, 6 }, PermissionsOf(role));
            // Edit logs land on OC_OPERATIONCLAIMS and ROLE_ROLEPERMISSION, one each.
            Assert.Single(Make.Logs(mark, "OC_OPERATIONCLAIMS", "EDIT"));
            Assert.Single(Make.Logs(mark, "ROLE_ROLEPERMISSION", "EDIT"));

            Assert.Equal("Rol isim alanı boş olamaz.", await Edit(role, ""));
            Assert.Equal("Rol bulunamadı", await Edit(int.MaxValue, "x"));
            // Seeded role 1 cannot be edited at all. Seeded role 2, named "admin", cannot be
            // renamed even to a different casing.
            Assert.Equal("SystemAdmin rolü düzenlenemez.", await Edit(1, "SystemAdmin"));
            Assert.Equal("Admin rolünün adı değiştirilemez.", await Edit(2, "Admin"));
            Assert.Equal("Bu rol adı sisteme ayrılmıştır, kullanılamaz.", await Edit(role, "systemadmin"));
            // Unknown permission ids are listed in the message, comma-separated, and the valid id
            // 1 is left out.
            Assert.Equal("Tanımsız yetki gönderildi: 50, 51", await Edit(role, "x", 1, 50, 51));
            // None of the refused edits changed this role, and seeded role 2 stays active and
            // named "admin".
            Assert.Equal(name, Make.Row<OperationClaim>(o => o.OC_ID == role).OC_Name);
            Assert.Equal(new[] { 5, 6 }, PermissionsOf(role));
            Assert.Equal((1, "admin"), (Make.Row<OperationClaim>(o => o.OC_ID == 2).OC_Status, Make.Row<OperationClaim>(o => o.OC_ID == 2).OC_Name));
        }

        [Fact]
        public async Task J17_DeleteRoleByIdAsync_deletes_a_passive_role_with_its_permissions_and_refuses_active_and_system_roles()
        {
            var passive = await Make.Role(_app, 7, 8);
            var active = await Make.Role(_app, 7);
            // Status 0 makes the first role passive, the state the delete requires.
            Make.Set<OperationClaim>(o => o.OC_ID == passive, o => o.OC_Status = 0);
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var roles = _app.Get<IRoleManager>(scope);
            async Task<(bool, string)> Delete(int id)
            {
                var result = await roles.DeleteRoleByIdAsync(id, Make.AdminId(), AppFixture.Request());
                return (result.success, result.message);
            }

            // A successful delete returns a null message.
            Assert.Equal((true, null), await Delete(passive));
            Assert.Null(Make.Row<OperationClaim>(o => o.OC_ID == passive));
            // The role's permission rows go with it, and each removal is audited once, with the
            // permissions logged under ROLE_PERMISSION.
            Assert.Empty(PermissionsOf(passive));
            Assert.Single(Make.Logs(mark, "OC_OPERATIONCLAIMS", "DELETE"));
            Assert.Single(Make.Logs(mark, "ROLE_PERMISSION", "DELETE"));

            Assert.Equal((false, "Rol bulunamadı"), await Delete(passive));
            Assert.Equal((false, "Aktif rol silinemez."), await Delete(active));
            // Role 1 is made passive so the call passes the active check and reaches the
            // system-role check. The finally block restores status 1 because the database is
            // shared with the rest of the collection.
            Make.Set<OperationClaim>(o => o.OC_ID == 1, o => o.OC_Status = 0);
            try
            {
                Assert.Equal((false, "Sistem rolü silinemez."), await Delete(1));
            }
            finally
            {
                Make.Set<OperationClaim>(o => o.OC_ID == 1, o => o.OC_Status = 1);
            }
            Assert.NotNull(Make.Row<OperationClaim>(o => o.OC_ID == active));
        }

        // ---- API keys ----

        [Fact]
        public void J18_Issue_returns_the_plain_key_once_and_stores_its_hash_and_the_distinct_valid_permissions()
        {
            var admin = Make.AdminId();
            var name = Make.Unique("issued-");
            var expires = DateTime.UtcNow.AddDays(30);
            using var scope = _app.Scope();
            var keys = _app.Get<IApiKeyService>(scope);

            // Permissions 2, 1, 2, 99: the duplicate 2 collapses and 99 is dropped, leaving 1 and
            // 2 stored.
            var data = Make.Json(keys.Issue(admin, name, new[] { 2, 1, 2, 99 }, expires).data);

            var plain = (string)data["plainKey"];
            // The plain key is "dyno_", six hex digits, an underscore and 43 base64url characters.
            // Only its hash is stored.
            Assert.Matches("^dyno_[0-9a-f]{6}_[A-Za-z0-9_-]{43}$", plain);
            var row = Make.Row<ApiKey>(k => k.API_Name == name);
            Assert.Equal(((int)data["id"], (string)data["keyPrefix"], GenericHelper.Hash(plain)), (row.API_ID, row.API_Prefix, row.API_KeyHash));
            // The stored prefix is the first 11 characters, "dyno_" plus the six hex digits.
            Assert.Equal(plain[..11], row.API_Prefix);
            Assert.Equal((admin, admin, 1), (row.API_OwnerUserId, row.API_CreatedByUserId, row.API_Status));
            Assert.Equal(new[] { 1, 2 }, Make.Rows<ApiKeyClaim>(c => c.AKC_ApiKeyId == row.API_ID).Select(c => c.AKC_PermissionId).OrderBy(i => i));

            // An empty permission list, or one holding only invalid ids such as 0 and 99, is
            // refused. The single row with this name shows that neither refused call stored a key.
            Assert.Equal("En az bir yetki seçilmelidir.", keys.Issue(admin, name, Array.Empty<int>(), null).message);
            Assert.Equal("Geçersiz yetki değerleri.", keys.Issue(admin, name, new[] { 0, 99 }, null).message);
            Assert.Single(Make.Rows<ApiKey>(k => k.API_Name == name));
        }

        [Fact]
        public async Task J19_ApiKeyManager_adds_lists_updates_and_deletes_key_records()
        {
            var owner = await Make.User(_app, await Make.Role(_app, 12));
            var admin = Make.AdminId();
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var manager = _app.Get<IApiKeyManager>(scope);
            // Builds a record with a unique prefix and a hash of its name, because AddAsync
            // refuses a record lacking either.
            ApiKeyDto Dto(string name, int? ownerId) => new() { Name = name, OwnerUserId = ownerId, Prefix = Make.Unique("dyno_"), KeyHash = GenericHelper.Hash(name) };

            var mine = (ApiKey)(await manager.AddAsync(Dto(Make.Unique("mine-"), null), admin, AppFixture.Request())).data;
            var theirs = (ApiKey)(await manager.AddAsync(Dto(Make.Unique("theirs-"), owner.USR_ID), admin, AppFixture.Request())).data;
            var second = (ApiKey)(await manager.AddAsync(Dto(Make.Unique("second-"), owner.USR_ID), admin, AppFixture.Request())).data;

            // With no owner given, the requester becomes the owner. The creator is the requester,
            // and status starts at 1.
            Assert.Equal((admin, admin, 1), (Make.Row<ApiKey>(k => k.API_ID == mine.API_ID).API_OwnerUserId, mine.API_CreatedByUserId, mine.API_Status));
            Assert.Equal(owner.USR_ID, Make.Row<ApiKey>(k => k.API_ID == theirs.API_ID).API_OwnerUserId);
            var listed = (List<ApiKeyListItemDto>)(await manager.GetAllAsync()).data;
            Assert.Superset(new HashSet<int> { mine.API_ID, theirs.API_ID, second.API_ID }, listed.Select(k => k.Id).ToHashSet());
            Assert.Equal(theirs.API_Prefix, ((ApiKeyListItemDto)(await manager.GetByIdAsync(theirs.API_ID)).data).Prefix);

            // Name and status change, but the prefix sent is not applied, so the stored prefix
            // stays the original.
            var updated = await manager.UpdateAsync(new ApiKeyDto { Id = second.API_ID, Name = "revoked", Status = 0, Prefix = "ignored" }, admin, AppFixture.Request());
            Assert.True(updated.success, updated.message);
            var row = Make.Row<ApiKey>(k => k.API_ID == second.API_ID);
            Assert.Equal(("revoked", 0, second.API_Prefix), (row.API_Name, row.API_Status, row.API_Prefix));
            // second, set to status 0, no longer appears for its owner, while theirs does.
            Assert.Equal(new[] { theirs.API_ID }, ((List<ApiKeyListItemDto>)(await manager.GetByUserIdAsync(owner.USR_ID)).data).Select(k => k.Id));

            // Delete removes the row outright and returns the deleted id as data.
            var deleted = await manager.DeleteAsync(theirs.API_ID, admin, AppFixture.Request());
            Assert.Equal((true, (object)theirs.API_ID), (deleted.success, deleted.data));
            Assert.Null(Make.Row<ApiKey>(k => k.API_ID == theirs.API_ID));
            // Audit recordType values follow the calls in order: three adds, the update, then the
            // delete.
            Assert.Equal(new[] { "ADD", "ADD", "ADD", "EDIT", "DELETE" }, Make.Logs(mark, "API_APIKEY").Where(l => l.LOG_Type == (int)LogType.ApiKey).Select(l => (string)Make.Value(l)["recordType"]));

            // The validation messages cover a missing hash, a missing id, and an id whose row is
            // already gone, for update, get and delete alike.
            Assert.Equal("Prefix ve KeyHash alanları boş olamaz.", (await manager.AddAsync(new ApiKeyDto { Name = "no-hash", Prefix = "dyno_x" }, admin, AppFixture.Request())).message);
            Assert.Equal("Id alanı boş olamaz.", (await manager.UpdateAsync(new ApiKeyDto { Name = "x" }, admin, AppFixture.Request())).message);
            Assert.Equal("ApiKey bulunamadı", (await manager.UpdateAsync(new ApiKeyDto { Id = theirs.API_ID }, admin, AppFixture.Request())).message);
            Assert.Equal("ApiKey bulunamadı", (await manager.GetByIdAsync(theirs.API_ID)).message);
            Assert.Equal("ApiKey bulunamadı", (await manager.DeleteAsync(theirs.API_ID, admin, AppFixture.Request())).message);
        }

        [Fact]
        public async Task J20_ApiKeyManager_grants_and_revokes_key_permissions()
        {
            var admin = Make.AdminId();
            var mark = Make.LastLogId();
            using var scope = _app.Scope();
            var manager = _app.Get<IApiKeyManager>(scope);
            // Issue gives the key permission 1, and the new key's id comes back in the JSON-shaped
            // result.
            var keyId = (int)Make.Json(_app.Get<IApiKeyService>(scope).Issue(admin, Make.Unique("claims-"), new[] { 1 }, null).data)["id"];
            // Reads the key's granted permission ids from the tuple list the manager returns as
            // data.
            async Task<int[]> Granted() => ((List<(int PermissionId, string PermissionName, string Description)>)(await manager.GetPermissionsByApiKeyIdAsync(keyId)).data).Select(p => p.PermissionId).ToArray();

            var catalogue = (List<(int PermissionId, string PermissionName, string Description)>)(await manager.GetApiKeyPermissionListAsync()).data;
            var added = await manager.AddClaimAsync(new ApiKeyClaimDto { ApiKeyId = keyId, PermissionId = 2 }, admin, AppFixture.Request());

            // The key permission catalogue has exactly two entries.
            Assert.Equal(new[] { (1, "Read", "Okuma"), (2, "Write", "Yazma") }, catalogue.Select(p => (p.PermissionId, p.PermissionName, p.Description)));
            Assert.True(added.success, added.message);
            var claim = (ApiKeyClaim)added.data;
            Assert.Equal((keyId, 2, 1), (claim.AKC_ApiKeyId, claim.AKC_PermissionId, Make.Row<ApiKeyClaim>(c => c.AKC_ID == claim.AKC_ID).AKC_Status));
            Assert.Equal(new[] { 1, 2 }, (await Granted()).OrderBy(i => i));

            var first = Make.Row<ApiKeyClaim>(c => c.AKC_ApiKeyId == keyId && c.AKC_PermissionId == 1).AKC_ID;
            // Claims are deleted by claim row id, not by permission id, so the row for permission
            // 1 is looked up first.
            Assert.True((await manager.DeleteClaimAsync(first, admin, AppFixture.Request())).success);
            Assert.Equal(new[] { 2 }, await Granted());
            // The claim created by Issue writes no AKC_APIKEYCLAIM log, so only the add and delete
            // made here appear.
            Assert.Equal(new[] { "ADD", "DELETE" }, Make.Logs(mark, "AKC_APIKEYCLAIM").Select(l => (string)Make.Value(l)["recordType"]));

            // A missing PermissionId is refused, and deleting the same claim a second time reports
            // it as not found.
            Assert.Equal("ApiKeyId ve PermissionId alanları boş olamaz.", (await manager.AddClaimAsync(new ApiKeyClaimDto { ApiKeyId = keyId }, admin, AppFixture.Request())).message);
            Assert.Equal("ApiKeyClaim bulunamadı", (await manager.DeleteClaimAsync(first, admin, AppFixture.Request())).message);
        }
    }
}
