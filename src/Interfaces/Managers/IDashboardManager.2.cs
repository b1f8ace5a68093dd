/*
 * Declares one asynchronous call that gathers dashboard information as an untyped payload.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
public interface IDashboardManager
{
    Task<GenericResponse<object>> GetDashboardInfos();
}
}
