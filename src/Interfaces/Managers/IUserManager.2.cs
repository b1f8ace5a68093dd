/*
 * Declares user administration: listing users and claims, fetching, adding, editing and deleting a
 * user, and exchanging a refresh token for a new token string.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IUserManager
    {
        GenericResponse<List<UserDto>> GetList(int userId);
        GenericResponse<string> RefreshToken(string refreshToken);
        GenericResponse<List<ClaimDto>> GetClaimList(int userId);
        /// <summary>
        /// Single-user reads and writes take the target user, or its data, together with the
        /// requesting user's id. Deleting, editing and adding also take the HTTP request, and only
        /// these four methods are asynchronous.
        /// </summary>
        Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int userId, int requestUserId);
        Task<GenericResponse<object>> DeleteUserAsync(int userId, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int requestUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> AddUserAsync(UserAddRequest userDto, int requestUserId, HttpRequest httpRequest);
    }
}
