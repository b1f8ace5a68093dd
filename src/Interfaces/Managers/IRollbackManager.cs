/*
 * Rolls a version back either to preproduction, which returns the version, or to production, which
 * returns only a success flag.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IRollbackManager
    {
        Task<ServiceResult<VRSVersion>> RollbackToPreprodAsync(int vrsId, int userId);
        Task<ServiceResult<bool>> RollbackToProdAsync(int vrsId, int userId);
    }
}
