/*
 * Repository contract for Container entities; it adds nothing to IRepository.
 */
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IContainerRepository : IRepository<Container>
    {
    }
}
