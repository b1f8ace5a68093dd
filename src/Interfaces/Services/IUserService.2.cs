/*
 * Contract for User entities: reads a user's claims, allowed page ids and role permissions, lists
 * users by an optional filter, finds one by mail, refresh token hash or id, and adds, updates or
 * deletes, with update and delete reporting a bool.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IUserService
    {
        List<OperationClaim> GetClaims(User user);
        List<int> GetAllowedPages(User user);
        List<RolePermission> GetPermissions(User user);
        List<User> GetList(Expression<Func<User, bool>> filter = null);
        void Add(User user);
        bool Update(User user);
        bool Delete(User user);
        User GetByMail(string email);
        User GetByRefreshTokenHash(string refreshToken);
        ServiceResult<User> GetById(int userid);
    }
}
