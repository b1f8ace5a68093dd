/*
 * Extension methods that append identity claims to a claim collection. Name, name identifier and
 * role use the standard ClaimTypes URIs, while email, permissions, site access, pages and API key
 * permissions use plain string claim types. The array methods add one claim per element in array
 * order, keeping duplicates. An empty array adds nothing, and a null array throws from ToList.
 */
using System.Security.Claims;

namespace Dashboard.Backend.BLL.Security.Extensions
{
    public static class ClaimExtensions
    {
        /// <summary>
        /// The type is the literal "email", not ClaimTypes.Email.
        /// </summary>
        public static void AddEmail(this ICollection<Claim> claims, string email)
        {
            claims.Add(new Claim("email", email));
        }
        public static void AddName(this ICollection<Claim> claims, string name)
        {
            claims.Add(new Claim(ClaimTypes.Name, name));
        }
        public static void AddNameIdentifier(this ICollection<Claim> claims, string nameIdentifier)
        {
            claims.Add(new Claim(ClaimTypes.NameIdentifier, nameIdentifier));
        }
        /// <summary>
        /// Each role becomes its own ClaimTypes.Role claim, so role checks see every entry.
        /// </summary>
        public static void AddRoles(this ICollection<Claim> claims, string[] roles)
        {
            roles.ToList().ForEach(role => claims.Add(new Claim(ClaimTypes.Role, role)));
        }
        public static void AddPermissions(this ICollection<Claim> claims, string[] permissions)
        {
            permissions.ToList().ForEach(permission => claims.Add(new Claim("Permissions", permission)));
        }

        public static void AddSiteAccess(this ICollection<Claim> claims, string[] siteAccess)
        {
            siteAccess.ToList().ForEach(s => claims.Add(new Claim("SiteAccess", s)));
        }

        public static void AddPages(this ICollection<Claim> claims, string[] pages)
        {
            pages.ToList().ForEach(s => claims.Add(new Claim("Pages", s)));
        }

        /// <summary>
        /// Each id is stored as its decimal string, so 7 becomes the claim value "7".
        /// </summary>
        public static void AddApiKeyPermissions(this ICollection<Claim> claims, int[] permissionIds)
        {
            permissionIds.ToList().ForEach(id => claims.Add(new Claim("ApiKeyPermissions", id.ToString())));
        }
    }
}
