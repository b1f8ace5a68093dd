/*
 * Repository for Component entities over DashboardContext, with two lookups that load a component
 * together with its parent, sub-components and component type. Each lookup opens its own context
 * and disposes it on return, so the returned graph is detached from any context.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Repositories
{
    public class ComponentRepository : GenericRepository<Component, DashboardContext>, IComponentRepository
    {
        /// <summary>
        /// Looks up by COM_ID; returns null when no row matches.
        /// </summary>
        public Component GetDetail(int id)
        {
            using var context = new DashboardContext();
            return context.COM_COMPONENT
                .Include(x => x.ParentComponent)
                .Include(x => x.SubComponents)
                .Include(x => x.ComponentType)
                .FirstOrDefault(t => t.COM_ID == id);
        }

        /// <summary>
        /// Matches on COM_ParentID and returns only the first child found, or null; with no
        /// ordering, which child comes back when several share a parent is not fixed by the query.
        /// </summary>
        public Component GetComponentByParentId(int parentId)
        {
            using var context = new DashboardContext();
            return context.COM_COMPONENT
                .Include(x => x.ParentComponent)
                .Include(x => x.SubComponents)
                .Include(x => x.ComponentType)
                .FirstOrDefault(t => t.COM_ParentID == parentId);
        }
    }
}
