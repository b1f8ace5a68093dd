/*
 * Serves PageType entities through inherited generic repository operations, adding no members of
 * its own.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
namespace Dashboard.Backend.BLL.Repositories
{
    public class PageTypeRepository : GenericRepository<PageType, DashboardContext>, IPageTypeRepository
    {
    }
}
