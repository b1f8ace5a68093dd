/*
 * Declares page container operations: adding, listing a page's containers, reordering, editing and
 * deleting. Every change takes the acting user id and the HTTP request, and only Edit is
 * asynchronous.
 */
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.Container;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers;

public interface IContainerManager
{
    GenericResponse<ContainerDto> Add(CreateContainerDto req, int userId, HttpRequest httpRequest);
    /// <summary>
    /// showPassives chooses whether passive containers are included in the returned list.
    /// </summary>
    GenericResponse<List<ContainerDto>> GetPageContainerList(int pageId, bool showPassives);
    GenericResponse<object> UpdateOrder(int containerId, int order, int userId, HttpRequest httpRequest);
    Task<GenericResponse<object>> Edit(UpdateContainerDto model, int userId, HttpRequest httpRequest);
    GenericResponse<object> Delete(int containerId, int userId, HttpRequest httpRequest);
}
