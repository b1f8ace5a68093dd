/*
 * Declares one read that returns every component type as a list of ComponentTypeDto inside a
 * GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.DTO.Settings;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IComponentTypeManager
    {
       GenericResponse<List<ComponentTypeDto>> GetAll();
    }
}
