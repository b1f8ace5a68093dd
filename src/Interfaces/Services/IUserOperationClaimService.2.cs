/*
 * Contract for UserOperationClaim entities: add and list return ServiceResult, while delete
 * returns nothing.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IUserOperationClaimService
    {
        ServiceResult<UserOperationClaim> Add(UserOperationClaim claim);
        void Delete(UserOperationClaim claim);
        ServiceResult<List<UserOperationClaim>> GetList();
    }
}
