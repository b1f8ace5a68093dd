/*
 * Exposes File entities through the generic repository; the using alias makes File mean the entity
 * type here.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Repositories
{
    public class FileRepository : GenericRepository<File, DashboardContext>, IFileRepository { }
}
