/*
 * Adds, orders, edits and deletes page containers and lists the containers of one page. Write
 * calls take the acting user's id and the HttpRequest, and only Edit is asynchronous.
 */
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.Container;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IContainerManager
    {
        GenericResponse<ContainerDto> Add(CreateContainerDto req, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<List<ContainerDto>> GetPageContainerList(int pageId, bool showPassives);
        /// <summary>
        /// The new order value for the container is passed in directly.
        /// </summary>
        GenericResponse<object> UpdateOrder(int containerId, int order, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        Task<GenericResponse<object>> Edit(UpdateContainerDto model, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> Delete(int containerId, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
    }
}
