/*
 * Declares component data operations that return a ServiceResult. These cover lookups by
 * predicate, id, id list or parent, existence and slug checks, and add, update and delete.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
public interface IComponentService
{
    ServiceResult<Component> GetByPredicate(Expression<Func<Component, bool>>? filter = null);
    ServiceResult<bool> IsExist(int id);
    ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? filter = null);
    ServiceResult<List<Component>> GetListByIds(List<int> ids);
    ServiceResult<List<Component>> GetListFull();
    ServiceResult<Component> GetById(int comId);
    ServiceResult<Component> GetParentComponent(int? parentId);
    ServiceResult<Component> GetParentComponentList(int? id);
    ServiceResult<Component> GetComponentProperty(int id);
    /// <summary>
    /// Returns a plain string built from a PageComponent and a value, without a ServiceResult
    /// wrapper.
    /// </summary>
    string GetComponentDropdownKey(PageComponent pcom, string value);
    ServiceResult<Component> Add(Component component);
    ServiceResult<Component> Update(Component component);
    /// <summary>
    /// Delete returns void, so callers get no result from it.
    /// </summary>
    void Delete(Component component);
    /// <summary>
    /// Slug checks take a nullable parent id, and the update variant also takes the component's own
    /// id.
    /// </summary>
    ServiceResult<bool> IsSlugExist(string slug, int? parentId);
    ServiceResult<bool> IsSlugExistForUpdate(string slug, int? parentId, int id);
}
}
