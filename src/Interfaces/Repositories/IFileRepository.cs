/*
 * Repository contract for the File entity; the alias names the entity, not System.IO.File.
 */
using Dashboard.Backend.DAL.Contracts;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IFileRepository : IRepository<File>
    {
    }
}
