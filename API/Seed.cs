using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.API
{
    /// <summary>
    /// What the code looks up by fixed id or name and cannot create itself: role 1 SystemAdmin,
    /// role 2 admin, one admin user holding role 2 and the root folders 1-3 that
    /// FileManager.SoftUpload files pages, menus and components under. Runs once, on an empty role table.
    /// </summary>
    public static class Seed
    {
        public const string AdminEmail = "admin@dashboard.local";
        public const string AdminPassword = "Admin.12345";

        public static void Run()
        {
            var roles = new GenericRepository<OperationClaim, DashboardContext>();
            if (roles.GetList().Any())
                return;

            roles.Add(new OperationClaim { OC_ID = 1, OC_Name = "SystemAdmin", OC_Status = 1 });
            roles.Add(new OperationClaim { OC_ID = 2, OC_Name = "admin", OC_Status = 1 });
            HashingHelper.CreatePasswordHash(AdminPassword, out var hash, out var salt);
            var admin = new GenericRepository<User, DashboardContext>().Add(new User
            {
                USR_Email = AdminEmail,
                USR_FirstName = "Admin",
                USR_LastName = "User",
                USR_PasswordHash = hash,
                USR_PasswordSalt = salt,
                USR_Status = 1,
                USR_UsePublish = true
            });
            new GenericRepository<UserOperationClaim, DashboardContext>().Add(new UserOperationClaim { UOC_UserID = admin.USR_ID, UOC_OperationClaimID = 2, UOC_Status = 1 });
            var folders = new GenericRepository<FileType, DashboardContext>();
            folders.Add(new FileType { FLT_ID = 1, FLT_Name = "Sayfa Dosyaları" });
            folders.Add(new FileType { FLT_ID = 2, FLT_Name = "Menu Dosyaları" });
            folders.Add(new FileType { FLT_ID = 3, FLT_Name = "Bileşen Dosyaları" });
        }
    }
}
