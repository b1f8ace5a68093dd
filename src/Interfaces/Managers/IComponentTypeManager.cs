/*
 * Lists all component types synchronously, with no filter.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IComponentTypeManager
    {
        GenericResponse<List<ComponentTypeDto>> GetAll();
    }
}
