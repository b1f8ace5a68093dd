/*
 * Binds the TokenOptions section once, then uses it both to sign new tokens and to check incoming
 * ones, so issuer, audience and key must agree on both paths. The shorter CreateToken overload
 * forwards with no API-key permission ids. ValidateToken builds its checks from the public static
 * ValidationParameters, so the same rules can be applied elsewhere.
 */
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Security.Extensions;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

namespace Dashboard.Backend.BLL.Managers.Utilities
{
    /// <summary>
    /// Issues and validates JWTs with the TokenOptions section. The claims are the ones AuthManager
    /// and UserFromJwtTokenService read back: "id", "email", one comma-separated "Permissions"
    /// claim and one "Pages" claim per allowed page.
    /// </summary>
    public class TokenHelper : ITokenHelper
    {
        private readonly TokenOptions _tokenOptions;

        public TokenHelper(IConfiguration configuration)
        {
            // Every method reads issuer, audience, key and lifetime from this object, so the
            // section has to be present.
            _tokenOptions = configuration.GetSection("TokenOptions").Get<TokenOptions>();
        }

        public AccessToken CreateToken(User user, List<OperationClaim> operationClaims, List<RolePermission> permissions, List<int> allowedPageList)
        {
            return CreateToken(user, operationClaims, permissions, allowedPageList, Array.Empty<int>());
        }

        public AccessToken CreateToken(User user, List<OperationClaim> operationClaims, List<RolePermission> permissions, List<int> allowedPageList, int[] apiKeyPermissionIds)
        {
            // This is local time, but JwtSecurityToken writes exp as UTC seconds. For example,
            // AccessTokenExpiration 30 at 14:00 gives exp 14:30 local, and that same value is
            // returned as Expiration.
            var expiration = DateTime.Now.AddMinutes(_tokenOptions.AccessTokenExpiration);
            var signingCredentials = SigningCredentialsHelper.CreateSigningCredentials(SecurityKeyHelper.CreateSecurityKey(_tokenOptions.SecurityKey));

            var claims = new List<Claim> { new Claim("id", user.USR_ID.ToString()) };
            claims.AddEmail(user.USR_Email);
            claims.AddName($"{user.USR_FirstName} {user.USR_LastName}");
            claims.AddRoles(operationClaims.Select(c => c.OC_Name).ToArray());
            // All permission ids go into a single claim, so ids 3, 5, 3 give "3,5". An empty list
            // still passes one empty string.
            claims.AddPermissions(new[] { string.Join(",", permissions.Select(p => p.ROLE_PermissionId).Distinct()) });
            // A null page list counts as empty, and ids 4 and 9 become the strings "4" and "9".
            claims.AddPages((allowedPageList ?? new List<int>()).Select(p => p.ToString()).ToArray());
            claims.AddApiKeyPermissions(apiKeyPermissionIds ?? Array.Empty<int>());

            var jwt = new JwtSecurityToken(
                issuer: _tokenOptions.Issuer,
                audience: _tokenOptions.Audience,
                claims: claims,
                notBefore: DateTime.Now,
                expires: expiration,
                signingCredentials: signingCredentials);

            return new AccessToken
            {
                Token = new JwtSecurityTokenHandler().WriteToken(jwt),
                Expiration = expiration
            };
        }

        /// <summary>
        /// Returns null for a token that is malformed, expired or not signed with this key.
        /// </summary>
        public ClaimsPrincipal ValidateToken(string token)
        {
            try
            {
                // With MapInboundClaims off, claim types stay as written, so "id" and "email" are
                // not renamed to the long ClaimTypes URIs. Any exception, not only a validation
                // failure, ends in the catch.
                return new JwtSecurityTokenHandler { MapInboundClaims = false }.ValidateToken(token, ValidationParameters(_tokenOptions), out _);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// All four checks are on, and a ClockSkew of zero drops the default five-minute grace, so
        /// a token with exp 14:30 fails at 14:30:01.
        /// </summary>
        public static TokenValidationParameters ValidationParameters(TokenOptions tokenOptions) => new TokenValidationParameters
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = tokenOptions.Issuer,
            ValidAudience = tokenOptions.Audience,
            IssuerSigningKey = SecurityKeyHelper.CreateSecurityKey(tokenOptions.SecurityKey),
            ClockSkew = TimeSpan.Zero
        };
    }
}
