using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Providers;
using Microsoft.AspNetCore.Authorization;

namespace Dashboard.Backend.BLL.Handler
{
    /// <summary>
    /// Passes a "Permissions:&lt;code&gt;" policy when the caller's comma-separated "Permissions"
    /// claim holds the id of that code in the permission catalogue (the code may also be the id
    /// itself). A singleton: it holds no scoped service.
    /// </summary>
    public class PermissionHandler : AuthorizationHandler<PermissionRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            var permission = GenericHelper.GetUserPermissions()
                .FirstOrDefault(p => p.Key == requirement.PermissionCode || p.Id.ToString() == requirement.PermissionCode);
            var granted = context.User.Claims
                .Where(c => c.Type == "Permissions")
                .SelectMany(c => c.Value.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

            if (permission != null && granted.Contains(permission.Id.ToString()))
            {
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
