/*
 * Handles sign-in, password change, logout and reading the caller's identity, for both users and
 * API keys. Calls that issue credentials return an AccessToken, and every call takes the current
 * HttpRequest.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;

using Dashboard.Backend.BLL.Security.Jwt;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IAuthManager
    {
        Task<GenericResponse<AccessToken>> LoginAsync(UserForLoginDto req, HttpRequest request);
        Task<GenericResponse<AccessToken>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest request);
        Task<GenericResponse<UserDto>> MeAsync(string token, HttpRequest request);
        Task<GenericResponse<bool>> LogoutAsync(HttpRequest request);
        /// <summary>
        /// These read the user id and permission ids from the request itself, not from an argument.
        /// </summary>
        Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest request);
        Task<GenericResponse<List<int>>> GetUserPermissionsFromTokenAsync(HttpRequest request);
        Task<GenericResponse<AccessToken>> LoginWithApiKeyAsync(string apiKey, HttpRequest httpReq);
    }
}
