/*
 * Declares reading, creating, updating and deleting Component entities, with most results wrapped
 * in ServiceResult. Queries take an id, a list of ids or an optional LINQ expression filter. The
 * two slug checks are scoped by a nullable parent id, and the update variant also takes the
 * component's own id.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IComponentService
    {
        /// <summary>
        /// The filter defaults to null, so callers may call this without an argument.
        /// </summary>
        public ServiceResult<Component> GetByPredicate(Expression<Func<Component, bool>> filter = null);
        public ServiceResult<bool> IsExist(int id);
        public ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>> filter = null);
        public ServiceResult<List<Component>> GetListByIds(List<int> ids);
        public ServiceResult<List<Component>> GetListFull();
        ServiceResult<Component> GetById(int comId);
        public ServiceResult<Component> GetParentComponent(int? parentId);
        public ServiceResult<Component> GetParentComponentList(int? id);
        public ServiceResult<Component> GetComponentProperty(int id);
        public ServiceResult<Component> Add(Component component);
        public ServiceResult<Component> Update(Component component);
        /// <summary>
        /// Delete returns nothing, so this contract reports no outcome to the caller.
        /// </summary>
        public void Delete(Component component);
        public ServiceResult<bool> IsSlugExist(string slug, int? parentId);
        public ServiceResult<bool> IsSlugExistForUpdate(string slug, int? parentId, int id);

    }
}
