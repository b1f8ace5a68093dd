/*
 * Reads pages from PAG_PAGE, either with chosen related data loaded or projected into a shape the
 * caller picks. Each method creates and disposes its own DashboardContext, so no context stays
 * open after a call returns. Only navigations named in Include are loaded.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Repositories
{
    public class PageRepository : GenericRepository<Page, DashboardContext>, IPageRepository
    {
        #region get specials

        /// <summary>
        /// The ThenInclude chain follows PageSubList only: each child page brings its PcomList
        /// entries, their PComponent and its ComponentType, while ParentPage is loaded alone.
        /// </summary>
        public List<Page> GetFullPage()
        {
            using (DashboardContext db = new DashboardContext())
            {
                return db.PAG_PAGE
                            .Include(x => x.ParentPage)
                            .Include(x => x.PageSubList)
                            .ThenInclude(x => x.PcomList)
                                .ThenInclude(x => x.PComponent)
                                    .ThenInclude(x => x.ComponentType)
                            .ToList();
            }
        }
        /// <summary>
        /// Returns null when no page has the id; the ! only silences the nullable warning.
        /// </summary>
        public Page GetPageWithParentAndChilds(int id)
        {
            using (DashboardContext db = new DashboardContext())
            {
                return db.PAG_PAGE
                    .Include(x => x.ParentPage)
                    .Include(x => x.PageSubList)
                    .FirstOrDefault(t => t.PAG_ID == id)!;
            }
        }
        public Page GetPageWithParent(int id)
        {
            using (DashboardContext db = new DashboardContext())
            {
                return db.PAG_PAGE
                    .Include(x => x.ParentPage)
                    .FirstOrDefault(t => t.PAG_ID == id)!;
            }
        }
        #endregion

        #region Custom Projections
        /// <summary>
        /// Filter and projection are expression trees, so EF Core turns them into SQL and fetches
        /// only the projected values; for example, props x =&gt; x.PAG_ID gives a List&lt;int&gt;.
        /// </summary>
        public List<T> GetListWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props)
        {
            using (DashboardContext db = new DashboardContext())
            {
                return db.PAG_PAGE.Where(filter).Select(props).ToList();
            }
        }
        /// <summary>
        /// The first match is taken without ordering, so with several matches the database decides
        /// which one is returned; with none, default(T) comes back.
        /// </summary>
        public T GetWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> selector)
        {
            using (DashboardContext db = new DashboardContext())
            {
                return db.PAG_PAGE.Where(filter).Select(selector).FirstOrDefault()!;
            }
        }
        #endregion
    }
}
