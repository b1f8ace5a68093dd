/*
 * Declares create, update, delete and lookup operations for Container entities, mixing synchronous
 * and Task-returning members.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IContainerService
    {
        ServiceResult<Container> Add(Container container);
        /// <summary>
        /// Update and Delete return ServiceResult&lt;object&gt;, so callers get a status but no
        /// typed Container back.
        /// </summary>
        ServiceResult<object> Update(Container container);
        ServiceResult<object> Delete(Container container);
        ServiceResult<Container> GetById(int containerId);
        Task<ServiceResult<List<Container>>> GetListByPageIdAsync(int pageId);
        /// <summary>
        /// GetList returns a bare list with no ServiceResult wrapper, unlike the other lookups.
        /// </summary>
        List<Container> GetList(Expression<Func<Container, bool>> filter = null);
        Task<ServiceResult<Container>> Get(Expression<Func<Container, bool>> filter = null);
    }
}
