/*
 * Provides component type lookups from the repository. Get and GetList wrap their results in
 * ServiceResult, while GetComponentType and GetComponentTypeList return the entities directly,
 * leaving null and empty handling to the caller.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Services
{
    public class ComponentTypeService : IComponentTypeService
    {
        private readonly IComponentTypeRepository _componentTypeRepository;
        public ComponentTypeService(IComponentTypeRepository componentTypeRepository)
        {
            _componentTypeRepository = componentTypeRepository;
        }

        /// <summary>
        /// The filter goes to the repository as given, and Success is set only when a type matches.
        /// </summary>
        public ServiceResult<ComponentType> Get(Expression<Func<ComponentType, bool>>? filter = null)
        {
            ComponentType ct = _componentTypeRepository.Get(filter);
            if (ct != null)
            {
                return new ServiceResult<ComponentType>
                {

                    Data = ct,
                    Success = true
                };
            }
            else
            {
                return new ServiceResult<ComponentType>();

            }
        }

        public ComponentType GetComponentType(int? typeId)
        {
            // The nullable typeId is compared directly against CMT_ID in the repository predicate.
            return _componentTypeRepository.Get(ct => ct.CMT_ID == typeId);
        }

        public List<ComponentType> GetComponentTypeList(List<int?> typeIds)
        {
            // Matches types whose CMT_ID appears in typeIds, and repeated IDs in the list do not
            // repeat a type in the result.
            return _componentTypeRepository.GetList(ct => typeIds.Contains(ct.CMT_ID)).ToList();
        }

        public ServiceResult<List<ComponentType>> GetList()
        {
            IList<ComponentType> componentTypes = _componentTypeRepository.GetList();
            // An empty table yields Success false with no Data, rather than a successful empty
            // list.
            if (componentTypes.Any())
            {
                return new ServiceResult<List<ComponentType>>
                {
                    Success = true,
                    Data = componentTypes.ToList()
                };
            }
            return new ServiceResult<List<ComponentType>>
            {
                Success = false
            };
        }
    }
}
