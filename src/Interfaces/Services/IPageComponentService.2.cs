/*
 * Contract for PageComponent entities, split into read and write regions. Reads cover use counts
 * per component, lookups by expression, id or pcom component id, filtered and projected lists, and
 * a page's parent components. Writes cover single add, update and delete, plus bulk update,
 * delete-all and remove over lists.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IPageComponentService
{
    #region Read
    ServiceResult<int> GetComponentUseCount(int componentId);
    ServiceResult<PageComponent> GetByPredicate(Expression<Func<PageComponent, bool>> filter = null);
    ServiceResult<PageComponent> GetByPcomComponentId(int pcomComponentId);
    ServiceResult<PageComponent> GetById(int id);
    ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>> filter = null);
    /// <summary>
    /// Projects each matching PageComponent to T through props; both arguments are required.
    /// </summary>
    ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> filter, Expression<Func<PageComponent, T>> props);
    ServiceResult<List<PageComponent>> GetPageParentPcoms(int pageId);
    #endregion

    #region Add/Update/Delete
    ServiceResult<PageComponent> Add(PageComponent pageComponent);
    ServiceResult<PageComponent> Update(PageComponent pageComponent);
    /// <summary>
    /// The bulk update returns nothing, unlike the single-item Update.
    /// </summary>
    void UpdateRange(IEnumerable<PageComponent> items);

    ServiceResult<Object> Delete(PageComponent pageComponent);

    ServiceResult<Object> DeleteAll(List<PageComponent> pageComponents);

    ServiceResult<Object> Remove(List<PageComponent> list);
    #endregion
}
