/*
 * Supplies GenericRepository behaviour for Setting over DashboardContext as ISettingRepository,
 * adding nothing.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;


namespace Dashboard.Backend.BLL.Repositories;

public class SettingRepository : GenericRepository<Setting, DashboardContext>, ISettingRepository
{
}
