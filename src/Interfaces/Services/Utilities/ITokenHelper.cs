/*
 * Declares issuing a token from a user and their claims, role permissions and allowed page
 * numbers, and turning a token string back into a ClaimsPrincipal.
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
        /// This overload also takes API key permission ids as an array.
        /// </summary>
        AccessToken CreateToken(User user, List<OperationClaim> operationClaims, List<RolePermission> permissions, List<int> allowedPageList, int[] apiKeyPermissionIds);
        ClaimsPrincipal ValidateToken(string token);
    }
}
