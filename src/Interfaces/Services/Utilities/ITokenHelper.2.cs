/*
 * Issues JWT access tokens from a user with its claims, role permissions and allowed page ids, and
 * reads a token string back into a ClaimsPrincipal.
 */
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;
using System.Security.Claims;

namespace Dashboard.Backend.BLL.Interfaces.Services.Utilities
{
    public interface ITokenHelper
    {
        AccessToken CreateToken(User user, List<OperationClaim> operationClaims, List<RolePermission> permissions, List<int> allowedPageList);
        /// <summary>
        /// Overload that also takes API key permission ids.
        /// </summary>
        AccessToken CreateToken(User user, List<OperationClaim> operationClaims, List<RolePermission> permissions, List<int> allowedPageList, int[] apiKeyPermissionIds);
        ClaimsPrincipal ValidateToken(string token);
    }
}
