/*
 * Fetches the site layout asynchronously for a given language code.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ILayoutManager
    {
        Task<GenericResponse<object>> GetLayout(string lang);
    }
}
