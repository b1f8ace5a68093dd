/*
 * Declares reading the current user from an HttpRequest, returning the JwtModel nested in
 * UserFromJwtTokenService.
 */
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;
using System.Text.Json;

namespace Dashboard.Backend.BLL.Services
{
    public interface IUserFromJwtTokenService
    {
        Task<UserFromJwtTokenService.JwtModel> GetUserByIdFromTokenAsync(HttpRequest request);
    }
}
