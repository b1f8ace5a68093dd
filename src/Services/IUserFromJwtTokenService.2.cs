/*
 * Reads an HTTP request asynchronously and yields the JwtModel type nested in
 * UserFromJwtTokenService.
 */
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services
{
    public interface IUserFromJwtTokenService
    {
        Task<UserFromJwtTokenService.JwtModel> GetUserByIdFromTokenAsync(HttpRequest request);
    }
}
