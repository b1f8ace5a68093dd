/*
 * Wraps an operation-claim repository with role operations that report outcomes through
 * ServiceResult. AddRole checks the name and stores a fresh entity. GetRoleById and GetRoles turn
 * a missing or empty lookup into a failure result, and UpdateRole reports failure when the
 * repository returns null. DeleteRole returns nothing, so callers get no outcome from it.
 */
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class RoleService : IRoleService
    {
        private readonly IOperationClaimsRepository _operationClaimRepository;
        public RoleService(IOperationClaimsRepository operationClaimRepository)
        {
            this._operationClaimRepository=operationClaimRepository;
        }
        public ServiceResult<OperationClaim> AddRole(OperationClaim req)
        {
            // IsNullOrEmpty rejects only null and "", so a whitespace-only name such as "  "
            // passes this check.
            if (string.IsNullOrEmpty(req.OC_Name))
            {
                return new ServiceResult<OperationClaim> { Success = false, Message = "Role name cannot be empty." };
            }
            // Only OC_Name and OC_Status are copied into a new entity, so any ID or other field on
            // req is ignored, and the new entity rather than req is returned as Data.
            var newRole = new OperationClaim{ OC_Name = req.OC_Name, OC_Status = req.OC_Status };
            _operationClaimRepository.Add(newRole);
            return new ServiceResult<OperationClaim> { Success = true, Data = newRole };
        }

        public void DeleteRole(OperationClaim req)
        {
         _operationClaimRepository.Delete(req);
        }

        public ServiceResult<OperationClaim> GetRoleById(int id)
        {
            var role = _operationClaimRepository.Get(x => x.OC_ID == id);
            if (role != null)
            {
                return new ServiceResult<OperationClaim> { Data = role, Success = true };
            }
            return new ServiceResult<OperationClaim> { Success = false, Message = "Role not found." };
        }

        public ServiceResult<List<OperationClaim>> GetRoles()
        {
           var roles = _operationClaimRepository.GetList().ToList();
            // An empty table yields Success = false with Data left unset, not a successful empty
            // list.
            if (roles.Any())
            {
                return new ServiceResult<List<OperationClaim>> { Data = roles, Success = true };
            }
            return new ServiceResult<List<OperationClaim>> { Success = false, Message = "No roles found." };
        }

        public ServiceResult<OperationClaim> UpdateRole(OperationClaim req)
        {
            var updatedRole = _operationClaimRepository.Update(req);
    
            // A null from the repository counts as a failure; nothing here catches exceptions, so
            // repository errors reach the caller.
            if (updatedRole != null)
            {
                return new ServiceResult<OperationClaim> { Data = updatedRole, Success = true };
            }
            return new ServiceResult<OperationClaim> { Success = false, Message  = "Entity not updated" };
        }
    }
}
