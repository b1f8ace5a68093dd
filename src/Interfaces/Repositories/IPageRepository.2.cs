/*
 * Extends the generic Page repository with full-page loading, loads of a page with its parent or
 * with both parent and children, and projected queries.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IPageRepository : IRepository<Page>
    {
        List<Page> GetFullPage();
        /// <summary>
        /// Both typed reads filter pages and project each match through props into T.
        /// </summary>
        List<T> GetListWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props);
        T GetWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props);
        Page GetPageWithParent(int id);
        Page GetPageWithParentAndChilds(int id);
    }
}
