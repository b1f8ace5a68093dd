/*
 * Declares lookups, single and bulk writes, and removal for PageComponent entities, mostly wrapped
 * in ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageComponentService
    {
        /// <summary>
        /// Returns a count for one component id as ServiceResult&lt;int&gt;.
        /// </summary>
        ServiceResult<int> GetComponentUseCount(int componentId);
        ServiceResult<PageComponent> GetByPredicate(Expression<Func<PageComponent, bool>> filter = null);
        ServiceResult<PageComponent> GetByPcomComponentId(int pcomComponentId);
        ServiceResult<PageComponent> GetById(int id);
        ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>> filter = null);
        /// <summary>
        /// Takes a required filter and a projection expression, so results come back as
        /// List&lt;T&gt; of the selected shape instead of whole entities.
        /// </summary>
        ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> filter, Expression<Func<PageComponent, T>> props);
        public ServiceResult<List<PageComponent>> GetPageParentPcoms(int pageId);
        ServiceResult<PageComponent> Add(PageComponent pageComponent);
        ServiceResult<PageComponent> Update(PageComponent pageComponent);
        /// <summary>
        /// UpdateRange returns nothing, unlike the single Update, which returns the wrapped entity.
        /// </summary>
        void UpdateRange(IEnumerable<PageComponent> items);
        ServiceResult<object> Delete(PageComponent pageComponent);
        /// <summary>
        /// DeleteAll and Remove both take a list and return ServiceResult&lt;object&gt;; the
        /// contract does not tell them apart.
        /// </summary>
        ServiceResult<object> DeleteAll(List<PageComponent> pageComponents);
        ServiceResult<object> Remove(List<PageComponent> list);
    }
}
