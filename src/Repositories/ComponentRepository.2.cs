/*
 * Reads a single component from DashboardContext with its parent, its child components and its
 * component type loaded in the same query. Each method opens its own context and disposes it
 * before returning, so the entity handed back is already detached from any live context. Only
 * these related objects are available on the result.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using System.Data.Entity;
using System.Linq;

namespace Dashboard.Backend.BLL.Repositories
{
    public class ComponentRepository : GenericRepository<Component, DashboardContext>, IComponentRepository
    {
        public Component GetDetail(int id)
        {
            using (var context = new DashboardContext())
            {
                // The Include calls load the navigations eagerly because the context is disposed
                // as soon as this method returns.
                return context.COM_COMPONENT
                  .Include(x => x.ParentComponent)
                  .Include(x => x.SubComponents)
                  .Include(x => x.ComponentType)
                  .FirstOrDefault(t => t.COM_ID == id);
            }
        }

        /// <summary>
        /// Looks up by parent id and returns only the first matching child, or null when none
        /// matches; no ordering is applied, so which child comes back among several is not fixed.
        /// </summary>
        public Component GetComponentByParentId(int parentId)
        {
            using (var context = new DashboardContext())
            {
                return context.COM_COMPONENT
                  .Include(x => x.ParentComponent)
                  .Include(x => x.SubComponents)
                  .Include(x => x.ComponentType)
                  .FirstOrDefault(t => t.COM_ParentID == parentId);
            }
        }
    }
}
