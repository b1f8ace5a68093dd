/*
 * Declares listing all OperationClaim records and adding one, with both results wrapped in
 * ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IOperationClaimService
    {
        public ServiceResult<List<OperationClaim>> GetList();
        public ServiceResult<OperationClaim> Add(OperationClaim claim);
    }
}
