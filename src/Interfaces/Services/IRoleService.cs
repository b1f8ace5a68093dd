/*
 * Declares role management over OperationClaim entities. Listing, getting by id, adding and
 * updating return ServiceResult, while DeleteRole returns nothing.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IRoleService
    {
        ServiceResult<List<OperationClaim>> GetRoles();
        ServiceResult<OperationClaim> GetRoleById(int id);
        ServiceResult<OperationClaim> AddRole(OperationClaim req);
        ServiceResult<OperationClaim> UpdateRole(OperationClaim req);
        void DeleteRole(OperationClaim req);
    }
}
