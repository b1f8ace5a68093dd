/*
 * Supplies GenericRepository behaviour for RolePermission over DashboardContext as
 * IRolePermissionRepository, with no members of its own.
 */
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Repositories;



namespace Dashboard.Backend.BLL.Repositories;

internal class RolePermissionRepository : GenericRepository<RolePermission, DashboardContext>, IRolePermissionRepository
{

}
