/*
 * Declares adding, deleting and listing UserOperationClaim records. Delete returns nothing, while
 * the others return ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IUserOperationClaimService
    {
        public ServiceResult<UserOperationClaim> Add(UserOperationClaim claim);
        public void Delete(UserOperationClaim claim);
        public ServiceResult<List<UserOperationClaim>> GetList();
    }
}
