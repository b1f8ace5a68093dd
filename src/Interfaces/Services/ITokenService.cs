/*
 * Declares asynchronous creation of an AccessToken for a given User.
 */
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{

    public interface ITokenService
    {
        Task<AccessToken> CreateToken(User user);
    }
}
