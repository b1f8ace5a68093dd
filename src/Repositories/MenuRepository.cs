using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Repositories
{
    /// <summary>
    /// The generic repository for Menu; MenuRepository.Command.cs adds Command.
    /// </summary>
    public partial class MenuRepository : GenericRepository<Menu, DashboardContext>, IMenuRepository
    {
    }
}
