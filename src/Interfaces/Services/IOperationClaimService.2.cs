using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    /// <summary>
    /// Contract for operation claims, which IRoleService also uses as roles.
    /// </summary>
    public interface IOperationClaimService
    {
        ServiceResult<List<OperationClaim>> GetList();
        ServiceResult<OperationClaim> Add(OperationClaim claim);
    }
}
