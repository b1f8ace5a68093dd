/*
 * Declares rolling back a version record by id, either to preprod, which returns a VRSVersion, or
 * to prod, which returns a boolean.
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
