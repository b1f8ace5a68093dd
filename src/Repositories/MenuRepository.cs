using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Repositories
{
    /// <summary>
    /// Adds nothing to the generic repository for Menu.
    /// </summary>
    public partial class MenuRepository : GenericRepository<Menu, DashboardContext>, IMenuRepository
    {
    }
}
