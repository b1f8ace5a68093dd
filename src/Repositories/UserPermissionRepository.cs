/*
 * Supplies GenericRepository behaviour for UserPermission over DashboardContext as
 * IUserPermissionRepository, with no members of its own.
 */
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Repositories;


namespace Dashboard.Backend.BLL.Repositories;

internal class UserPermissionRepository : GenericRepository<UserPermission, DashboardContext>, IUserPermissionRepository
{
    
}
