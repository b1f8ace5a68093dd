/*
 * Supplies GenericRepository behaviour for VRSVersion over DashboardContext as IVersionRepository,
 * adding nothing.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;


namespace Dashboard.Backend.BLL.Repositories;

public class VersionRepository : GenericRepository<VRSVersion, DashboardContext>, IVersionRepository
{
}
