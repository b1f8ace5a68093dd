/*
 * Searches the site by keyword and returns one numbered page of results asynchronously.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Site;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ISiteManager
    {
        Task<GenericResponse<SearchResponseList>> SearchAsync(string keyword, int page);
    }
}
