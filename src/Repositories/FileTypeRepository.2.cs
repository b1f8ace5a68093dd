/*
 * Exposes FileType entities through the generic repository over DashboardContext, adding no
 * members.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Repositories
{
    public class FileTypeRepository : GenericRepository<FileType, DashboardContext>, IFileTypeRepository { }
}
