/*
 * Declares component management: creating, editing, copying and deleting components, batch and
 * tree creation, exporting a component with its children, and queries by id, parent or usage page.
 * Only DeleteAsync is asynchronous. Every change takes the acting user id and the HTTP request.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
public interface IComponentManager
{
    Task<GenericResponse<object>> DeleteAsync(int componentID, int userid, HttpRequest httpRequest);
    GenericResponse<object> Create(ComponentViewModel viewModel, int userid, HttpRequest httpRequest);
    GenericResponse<object> Edit(ComponentViewModel viewModel, int userid, HttpRequest httpRequest);
    GenericResponse<object> Copy(int componentId, int userid, HttpRequest httpRequest);
    GenericResponse<object> CreateWithChildren(ComponentViewModel viewModel, int userid, HttpRequest httpRequest);
    GenericResponse<List<object>> CreateBatch(List<ComponentDto> components, int userid, HttpRequest httpRequest);
    GenericResponse<ComponentDto> ExportWithChildren(int id);
    GenericResponse<ComponentDto> GetById(int id);
    GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId);
    /// <summary>
    /// Lists components under a parent id, with isOnlyActive choosing whether only active ones are
    /// returned.
    /// </summary>
    GenericResponse<List<ComponentDto>> GetAll(int parentId, bool isOnlyActive);
}
}
