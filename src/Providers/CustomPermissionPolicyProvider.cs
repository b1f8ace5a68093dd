/*
 * Builds authorization policies on demand from their names. A name starting with "Permissions:"
 * becomes a policy holding one PermissionRequirement whose code is the rest of the name, so
 * "Permissions:Report.View" yields the code "Report.View". Any other name yields null, which means
 * no policy is found for it.
 */
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Providers
{
    public class PermissionRequirement : IAuthorizationRequirement
    {
        public string PermissionCode { get; }

        public PermissionRequirement(string permissionCode)
        {
            PermissionCode = permissionCode;
        }
    }



    public class CustomPermissionPolicyProvider : IAuthorizationPolicyProvider
    {
        private const string PREFIX = "Permissions:";

        public Task<AuthorizationPolicy?> GetPolicyAsync(string policyName)
        {
            // StartsWith with a single string argument is case-sensitive, so "permissions:" does
            // not match. A name of exactly "Permissions:" produces an empty code.
            if (policyName.StartsWith(PREFIX))
            {
                var permissionCode = policyName.Substring(PREFIX.Length);
                var policy = new AuthorizationPolicyBuilder()
                    .AddRequirements(new PermissionRequirement(permissionCode))
                    .Build();
                return Task.FromResult<AuthorizationPolicy?>(policy);
            }
            return Task.FromResult<AuthorizationPolicy?>(null);
        }

        // Default policy requires an authenticated user
        public Task<AuthorizationPolicy?> GetDefaultPolicyAsync() => Task.FromResult<AuthorizationPolicy?>(
            new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

        // Fallback policy is null
        public Task<AuthorizationPolicy?> GetFallbackPolicyAsync() => Task.FromResult<AuthorizationPolicy?>(null);
    }
}
