/*
 * Lists, reads, adds, edits and deletes users and their claims, and refreshes tokens.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IUserManager
    {
        GenericResponse<List<UserDto>> GetList(int userId);
        /// <summary>
        /// The response carries a string, and the replacement refresh token comes back through the
        /// out parameter, so callers must read both.
        /// </summary>
        GenericResponse<string> RefreshToken(string refreshToken, out string newRefreshToken);

        GenericResponse<List<ClaimDto>> GetClaimList(int userId);

        /// <summary>
        /// Takes both the target user's id and the id of the user making the request.
        /// </summary>
        Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int userId, int requestUserId);

        Task<GenericResponse<object>> DeleteUserAsync(int userId, int requestUserId, HttpRequest httpRequest);

        Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int requestUserId, HttpRequest httpRequest);

        Task<GenericResponse<object>> AddUserAsync(DTO.Request.Auth.UserAddRequest userDto, int requestUserId, HttpRequest httpRequest);

    }
}
