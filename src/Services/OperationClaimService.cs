/*
 * Adds and lists operation claims through a claims repository. A null add result or an empty list
 * becomes a failed ServiceResult with a message. Neither method catches exceptions, so repository
 * errors reach the caller.
 */
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;

namespace Dashboard.Backend.BLL.Services
{
    public class OperationClaimService : IOperationClaimService
    {
        private readonly IOperationClaimsRepository _operationClaimsRepository;
        public OperationClaimService(IOperationClaimsRepository operationClaimsRepository)
        {
            _operationClaimsRepository = operationClaimsRepository;
        }

        public ServiceResult<OperationClaim> Add(OperationClaim claim)
        {
            // Success depends only on the repository returning a non-null claim, and the returned
            // instance, not the argument, becomes Data.
            var addedClaim = _operationClaimsRepository.Add(claim);
            if (addedClaim != null)
            {
                return new ServiceResult<OperationClaim> { Data = addedClaim, Success = true };
            }
            else
            {
                return new ServiceResult<OperationClaim>() { Success = false, Message = "Failed to add operation claim." };
            }
        }

        public ServiceResult<List<OperationClaim>> GetList()
        {
            var claims = _operationClaimsRepository.GetList().ToList();
            // An empty claim set is reported as a failure, so Success alone cannot tell "none
            // exist" from an error.
            if (claims.Any())
            {
                return new ServiceResult<List<OperationClaim>> { Data = claims, Success = true };
            }
            else
            {
                return new ServiceResult<List<OperationClaim>> { Success = false, Message = "No operation claims found." };
            }
        }
    }

   
}
