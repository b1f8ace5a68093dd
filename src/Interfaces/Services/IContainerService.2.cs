/*
 * Contract for Container entities: synchronous add, update, delete and lookup by id, plus async
 * listing by page id and an async single-item query by an optional expression filter.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IContainerService
{
    ServiceResult<Container> Add(Container container);
    ServiceResult<object> Update(Container container);
    ServiceResult<object> Delete(Container container);
    ServiceResult<Container> GetById(int containerId);
    Task<ServiceResult<List<Container>>> GetListByPageIdAsync(int pageId);
    /// <summary>
    /// Unlike its siblings, returns a bare list with no ServiceResult wrapper, and the filter may
    /// be omitted.
    /// </summary>
    List<Container> GetList(Expression<Func<Container, bool>> filter = null);
    Task<ServiceResult<Container>> Get(Expression<Func<Container, bool>> filter = null);
}
