/*
 * Creates, edits, copies, deletes and reads components, including whole trees with their children.
 * Write calls take the acting user's id and the HttpRequest, and only DeleteAsync is asynchronous.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IComponentManager
    {
        Task<GenericResponse<object>> DeleteAsync(int componentID, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> Create(ComponentViewModel viewModel, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> Edit(ComponentViewModel viewModel, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> Copy(int componentId, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> CreateWithChildren(ComponentViewModel viewModel, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        /// <summary>
        /// Takes plain ComponentDto items rather than the view model that the single-item calls
        /// above take.
        /// </summary>
        GenericResponse<List<object>> CreateBatch(List<ComponentDto> components, int userid, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        /// <summary>
        /// Returns the same ComponentDto type that CreateBatch accepts as a list element.
        /// </summary>
        GenericResponse<ComponentDto> ExportWithChildren(int id);

        GenericResponse<ComponentDto> GetById(int id);

        GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId);

        /// <summary>
        /// parentId selects whose child components are listed, and isOnlyActive narrows the list
        /// further.
        /// </summary>
        GenericResponse<List<ComponentDto>> GetAll(int parentId, bool isOnlyActive);
    }
}
