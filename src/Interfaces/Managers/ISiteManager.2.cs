/*
 * Declares a paged keyword search that returns a Site.SearchResponseList inside a GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ISiteManager
    {
        Task<GenericResponse<Site.SearchResponseList>> SearchAsync(string keyword, int page);
    }
}
