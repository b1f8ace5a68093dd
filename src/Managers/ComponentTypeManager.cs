/*
 * Loads the component type list through the component type service and, when that call succeeds,
 * maps the entities to DTOs with AutoMapper and returns them in a generic response.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Managers
{
    public class ComponentTypeManager : IComponentTypeManager
    {
        private readonly IComponentTypeService _componentTypeService;
        private readonly IMapper _mapper;
        public ComponentTypeManager(IComponentTypeService componentTypeService, IMapper mapper)
        {
            _componentTypeService = componentTypeService;
            _mapper = mapper;
        }

        /// <summary>
        /// Only a successful service result sets success and data; on failure the same empty
        /// response object is returned and the service's error is not copied into it.
        /// </summary>
        public GenericResponse<List<ComponentTypeDto>> GetAll()
        {
            var returnValue = new GenericResponse<List<ComponentTypeDto>>();
            var getData = _componentTypeService.GetList();
            if(getData.Success)
            {
                returnValue.success = true;
                returnValue.data = _mapper.Map<List<ComponentTypeDto>>(getData.Data);
                return returnValue;
            }

            return returnValue;
        }
    }
}
