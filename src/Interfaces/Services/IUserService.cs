/*
 * Declares the user lookups and changes that the business layer uses. Claims, role permissions and
 * allowed page numbers come back as the same list types that ITokenHelper.CreateToken takes.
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
        /// <summary>
        /// The filter is an expression tree rather than a delegate, so an implementation can
        /// translate it into a query; it defaults to null.
        /// </summary>
        List<User> GetList(Expression<Func<User, bool>> filter = null);
        void Add(User user);
        bool Update(User user);
        bool Delete(User user);
        User GetByMail(string email);
        User GetByRefreshTokenHash(string refreshToken);
        /// <summary>
        /// Unlike the other lookups, this one wraps the user in a ServiceResult.
        /// </summary>
        ServiceResult<User> GetById(int userid);
    }
}
