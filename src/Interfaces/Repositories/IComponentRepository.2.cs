/*
 * Extends the generic Component repository with a lookup of one component by parent id and a
 * detail load by id.
 */
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IComponentRepository : IRepository<Component>
    {
        Component GetComponentByParentId(int parentId);
        Component GetDetail(int id);
    }
}
