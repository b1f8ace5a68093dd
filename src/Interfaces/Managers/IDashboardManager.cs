/*
 * Exposes a single asynchronous call that gathers the dashboard's summary data and returns it
 * untyped in a GenericResponse.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.DAL.Entity;


namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IDashboardManager
    {
        Task<GenericResponse<object>> GetDashboardInfos();
    }
}
