/*
 * Repository for File entities over DashboardContext; the fully qualified name avoids clashing
 * with System.IO.File.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Repositories
{
    public class FileRepository : GenericRepository<Dashboard.Backend.DAL.Entity.File, DashboardContext>, IFileRepository
    {
    }
}
