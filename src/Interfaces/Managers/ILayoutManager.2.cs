/*
 * Declares an asynchronous lookup of the site layout for a given language.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface ILayoutManager
    {
        Task<GenericResponse<object>> GetLayout(string lang);
    }
}
