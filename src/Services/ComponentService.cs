/*
 * Wraps component repository calls in ServiceResult objects, setting Success to true and filling
 * Data only when a lookup or write returns a non-null entity, while the slug and existence checks
 * always report Success true and carry their answer in Data. The list methods first load the
 * components, then fetch all of their component types in one query keyed by ID and attach each
 * type and its name in memory. GetList also builds a property model from each component's raw
 * properties and adds a usage count taken from active page-component links. GetListFull is GetList
 * with no filter.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Services
{
    public class ComponentService : IComponentService
    {
        private readonly IComponentRepository _repository;
        /// <summary>
        /// The type repository is read only by the list methods, and the page-component repository
        /// only by GetUsageCounts.
        /// </summary>
        private readonly IComponentTypeRepository _componentTypeRepository;
        private readonly IPageComponentRepository _pageComponentRepository;

        public ComponentService(IComponentRepository repository, IComponentTypeRepository componentTypeRepository, IPageComponentRepository pageComponentRepository)
        {
            _repository = repository;
            _componentTypeRepository = componentTypeRepository;
            _pageComponentRepository = pageComponentRepository;
        }

        /// <summary>
        /// Maps each component ID to the number of distinct pages that use it through a
        /// page-component row with status above zero. For example, rows (component 5, page 1), (5,
        /// 1) and (5, 2) give 5 → 2, because duplicates on one page count once. Components with no
        /// active row are absent from the dictionary.
        /// </summary>
        private Dictionary<int, int> GetUsageCounts()
        {
            IQueryable<PageComponent> q = _pageComponentRepository.Table(t => t.PCOM_Status > 0);
            // The projection and Distinct are applied to the query before ToList, so only the
            // (component, page) pairs are materialized, and the grouping then happens in memory on
            // those pairs.
            var projected = q.Select(t => new { t.PCOM_ComponentID, t.PCOM_PageID }).Distinct().ToList();
            return projected
                .GroupBy(x => x.PCOM_ComponentID)
                .ToDictionary(g => g.Key, g => g.Count());
        }

        /// <summary>
        /// Success and Data are set only when the repository hands back a non-null entity.
        /// </summary>
        public ServiceResult<Component> Add(Component component)
        {
            ServiceResult<Component> serviceResult = new();
            Component addedComponent = _repository.Add(component);
            if (addedComponent != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = addedComponent;
                return serviceResult;
            }
            return serviceResult;
        }

        public void Delete(Component component)
        {
            _repository.Delete(component);
        }

        public ServiceResult<Component> GetById(int comId)
        {
            ServiceResult<Component> serviceResult = new();
            // The entity is returned as stored, without its type, properties or usage count filled
            // in.
            Component component = _repository.Get(t => t.COM_ID == comId);
            if (component != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = component;
                return serviceResult;
            }
            return serviceResult;
        }

        public ServiceResult<Component> GetByPredicate(Expression<Func<Component, bool>>? filter = null)
        {
            ServiceResult<Component> serviceResult = new();
            // The filter, including a null one, goes to the repository unchanged, and the result
            // succeeds only when a component is found.
            Component component = _repository.Get(filter);
            if (component != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = component;
            }
            return serviceResult;
        }

        /// <summary>
        /// Unlike GetList, this fills in only the type and type name, not properties or usage
        /// counts.
        /// </summary>
        public ServiceResult<List<Component>> GetListByIds(List<int> ids)
        {
            ServiceResult<List<Component>> result = new()
            {
                Success = true,
                Data = new List<Component>()
            };

            // A null or empty ID list returns a successful empty list without querying the
            // repository.
            if (ids == null || !ids.Any())
            {
                return result;
            }

            List<Component> components = _repository
                .GetList(x => ids.Contains(x.COM_ID))
                .ToList();

            // Collecting the distinct type IDs first lets all types load in one query instead of
            // one per component, and components with no type ID are skipped.
            List<int> typeIds = components
                .Where(x => x.COM_TypeID.HasValue)
                .Select(x => x.COM_TypeID!.Value)
                .Distinct()
                .ToList();

            // When no component has a type, the type query is skipped entirely.
            Dictionary<int, ComponentType> typesById = typeIds.Any()
                ? _componentTypeRepository.GetList(t => typeIds.Contains(t.CMT_ID)).ToDictionary(t => t.CMT_ID)
                : new Dictionary<int, ComponentType>();

            // A component whose type ID matches no loaded type gets null here, so its TypeName
            // below becomes null as well. This line must run before the next one, which reads
            // ComponentType.
            components.ForEach(x => x.ComponentType = x.COM_TypeID.HasValue && typesById.TryGetValue(x.COM_TypeID.Value, out var type) ? type : null);
            components.ForEach(x => x.TypeName = x.ComponentType?.CMT_Name);

            result.Data = components;
            return result;
        }

        /// <summary>
        /// Success is true even when no component matches, and Data is then an empty list.
        /// </summary>
        public ServiceResult<List<Component>> GetList(Expression<Func<Component, bool>>? filter = null)
        {
            ServiceResult<List<Component>> result = new();
            result.Success = true;

            List<Component> components = _repository.GetList(filter).ToList();

            List<int> typeIds = components
                .Where(x => x.COM_TypeID.HasValue)
                .Select(x => x.COM_TypeID!.Value)
                .Distinct()
                .ToList();

            Dictionary<int, ComponentType> typesById = typeIds.Any()
                ? _componentTypeRepository.GetList(t => typeIds.Contains(t.CMT_ID)).ToDictionary(t => t.CMT_ID)
                : new Dictionary<int, ComponentType>();

            components.ForEach(x => x.ComponentType = x.COM_TypeID.HasValue && typesById.TryGetValue(x.COM_TypeID.Value, out var type) ? type : null);

            components.ForEach(x => x.TypeName = x.ComponentType?.CMT_Name);

            // Properties are rebuilt from COM_Properties on every call and cleared to null when
            // the raw value is absent, so no stale model stays attached.
            components.ForEach(x =>
            {
                if (x.COM_Properties != null)
                {
                    x.properties = new DAL.DTO.PropertyModel(x.COM_Properties);
                }
                else
                {
                    x.properties = null;
                }
            });

            // Usage counts are computed once for all components rather than once per component. A
            // component missing from the dictionary gets 0, so with counts {5: 2}, component 7
            // gets 0.
            Dictionary<int, int> usageCounts = GetUsageCounts();
            foreach (Component com in components)
            {
                com.usecount = usageCounts.TryGetValue(com.COM_ID, out int cnt) ? cnt : 0;
            }

            result.Success = true;
            result.Data = components;
            return result;
        }

        /// <summary>
        /// Slugs are compared only among components that share the same parent ID, so the same slug
        /// under another parent is not a clash.
        /// </summary>
        public ServiceResult<bool> IsSlugExist(string slug, int? parentId)
        {
            ServiceResult<bool> result = new();
            if (_repository.Get(x => x.COM_ParentID == parentId && x.COM_Slug == slug) != null)
            {
                result.Success = true;
                result.Data = true;
                return result;
            }
            result.Success = true;
            result.Data = false;
            return result;
        }

        public ServiceResult<bool> IsSlugExistForUpdate(string slug, int? parentId, int id)
        {
            ServiceResult<bool> result = new();
            // Excluding the component's own ID keeps its current slug from counting as a clash
            // with itself.
            if (_repository.Get(x => x.COM_ParentID == parentId && x.COM_Slug == slug && x.COM_ID != id) != null)
            {
                result.Success = true;
                result.Data = true;
                return result;
            }
            result.Success = true;
            result.Data = false;
            return result;
        }

        /// <summary>
        /// The lookup matches a component whose COM_ParentID equals the given value, so the result
        /// is a child of that ID rather than the component with that ID.
        /// </summary>
        public ServiceResult<Component> GetParentComponent(int? parentId)
        {
            Component parent = _repository.Get(t => t.COM_ParentID == parentId);
            if (parent != null)
            {
                return new ServiceResult<Component>
                {
                    Success = true,
                    Data = parent
                };
            }
            return new ServiceResult<Component>();
        }

        public ServiceResult<List<Component>> GetListFull() => GetList();

        /// <summary>
        /// A component whose parent is id, with its parent, children and type loaded.
        /// </summary>
        public ServiceResult<Component> GetParentComponentList(int? id)
        {
            // A null id returns an unsuccessful result without calling the repository.
            var component = id.HasValue ? _repository.GetComponentByParentId(id.Value) : null;
            return new ServiceResult<Component> { Success = component != null, Data = component };
        }

        /// <summary>
        /// The component with its parent, children and type loaded.
        /// </summary>
        public ServiceResult<Component> GetComponentProperty(int id)
        {
            var component = _repository.GetDetail(id);
            return new ServiceResult<Component> { Success = component != null, Data = component };
        }

        public ServiceResult<bool> IsExist(int id)
        {
            // Success is always true, and Data tells whether a component with this ID exists.
            if (_repository.Get(t => t.COM_ID == id) != null)
            {
                return new ServiceResult<bool>
                {

                    Success = true,
                    Data = true
                };
            }
            else
            {
                return new ServiceResult<bool>
                {
                    Success = true,
                    Data = false
                };
            }
        }

        public ServiceResult<Component> Update(Component component)
        {
            ServiceResult<Component> serviceResult = new();
            // Success and Data are set only when the repository returns a non-null entity.
            Component updatedComponent = _repository.Update(component);
            if (updatedComponent != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = updatedComponent;
                return serviceResult;
            }
            return serviceResult;
        }
    }
}
