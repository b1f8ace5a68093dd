/*
 * Adds to the generic page repository: loading full pages, projecting pages to any type, and reads
 * that include a page's parent or children.
 */
using System.Linq.Expressions;
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IPageRepository : IRepository<Page>
    {
        List<Page> GetFullPage();
        /// <summary>
        /// The props expression projects each matching page to T, so the caller chooses which
        /// values come back.
        /// </summary>
        List<T> GetListWithType<T>(
            Expression<Func<Page, bool>> filter,
            Expression<Func<Page, T>> props);
        T GetWithType<T>(
            Expression<Func<Page, bool>> filter,
            Expression<Func<Page, T>> props);
        Page GetPageWithParent(int id);
        Page GetPageWithParentAndChilds(int id);
    }
}
