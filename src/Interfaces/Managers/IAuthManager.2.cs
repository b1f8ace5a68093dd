/*
 * Declares authentication operations. Password login, API-key login and password change each yield
 * an AccessToken, while the other methods read the caller's profile, user id or permission ids
 * from a token or the HTTP request.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Dashboard.Backend.BLL.Security.Jwt;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IAuthManager
    {
        /// <summary>
        /// LoginAsync, ChangePasswordAsync and the two token readers accept a null request, unlike
        /// MeAsync, LogoutAsync and LoginWithApiKeyAsync.
        /// </summary>
        Task<GenericResponse<AccessToken>> LoginAsync(UserForLoginDto req, HttpRequest? request);
        Task<GenericResponse<AccessToken>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest? request);
        Task<GenericResponse<UserDto>> MeAsync(string token, HttpRequest request);
        Task<GenericResponse<bool>> LogoutAsync(HttpRequest request);
        Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest? request);
        Task<GenericResponse<List<int>>> GetUserPermissionsFromTokenAsync(HttpRequest? request);
        Task<GenericResponse<AccessToken>> LoginWithApiKeyAsync(string apiKey, HttpRequest httpReq);
    }
}
