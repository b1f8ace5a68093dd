/*
 * Adds two lookups to the generic component repository: one by parent id and one detailed read of
 * a single component.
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
