/*
 * Creates, reads, updates and deletes roles, which are stored as OperationClaim entities, through
 * synchronous repository calls. Results are wrapped in ServiceResult with English messages.
 * Not-found, empty and null-update cases come back as Success false rather than as exceptions.
 * DeleteRole returns nothing and lets repository errors propagate.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Uygulama katmanı — IOperationClaimsRepository üzerinden iş kurallarını uygular;
    /// ServiceResult üretir. DAL
    /// somut sınıfına bağımlı değil.
    /// </summary>
    public class RoleService : IRoleService
    {
        private readonly IOperationClaimsRepository _operationClaimRepository;
        public RoleService(IOperationClaimsRepository operationClaimRepository)
        {
            _operationClaimRepository=     operationClaimRepository;
        }
        public ServiceResult<OperationClaim> AddRole(OperationClaim req)
        {
            // Only a null or empty name is rejected; a name made only of whitespace passes.
            if (string.IsNullOrEmpty(req.OC_Name))
            {
                return new ServiceResult<OperationClaim> { Success =            false, Message=                 
                    "Role name cannot be empty." };
            }
            // Only OC_Name and OC_Status are copied, so any id or other fields set on req are
            // ignored.
            var role=new     OperationClaim
            {
                OC_Name=req.OC_Name,                OC_Status=req.OC_Status
            };
            // The return value of Add is not used; the local role object is what goes back as
            // Data.
            _operationClaimRepository.Add(role);
            return new ServiceResult<OperationClaim>
                { Success= true, Data=role };
        }
        public void DeleteRole(OperationClaim req)
        {
            _operationClaimRepository.Delete(req);
        }

        public ServiceResult<OperationClaim> GetRoleById(int id)
        {
            var role=_operationClaimRepository.Get(x=>x.OC_ID==id);
            if (role!=null)
            {
                return new ServiceResult<OperationClaim> { Data=role, Success =            true };
            }
            return new ServiceResult<OperationClaim> { Success =            false, Message=                 
                    "Role not found."};
        }

        public ServiceResult<List<OperationClaim>> GetRoles()
        {
            var roles=_operationClaimRepository.GetList().ToList();
            // An empty list counts as a failure, not as an empty success.
            if (roles.                   Any())
            {
                return new ServiceResult<List<OperationClaim>> { Data =            roles, Success= true };
            }
            return new ServiceResult<List<OperationClaim>> { Success =            false, Message=                 
                    "No roles found."};
        }

        public ServiceResult<OperationClaim> UpdateRole(OperationClaim req)
        {
            // A null from the repository's Update is treated as failure; anything else is returned
            // as the updated role.
            var role=_operationClaimRepository.Update(req);
            if (role!=                   null)
            {
                return new ServiceResult<OperationClaim> { Data =            role, Success=                  
                    true };
            }
            return new ServiceResult<OperationClaim> { Success =            false, Message=                 
                    "Entity not updated"};
        }
    }
}
