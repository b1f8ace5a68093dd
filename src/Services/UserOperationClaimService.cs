/*
 * Wraps the user-to-role link repository in ServiceResult outcomes. Add reports failure when the
 * repository returns null, and GetList reports failure along with an empty list when no links
 * exist. Delete passes straight through and returns nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class UserOperationClaimService : IUserOperationClaimService
    {
        private readonly IUserOperationClaimRepository _userOperationClaimRepository;
        public UserOperationClaimService(IUserOperationClaimRepository userOperationClaimRepository)
        {
            this._userOperationClaimRepository=userOperationClaimRepository;
        }
        public ServiceResult<UserOperationClaim> Add(UserOperationClaim claim)
        {
            // Success depends only on the repository returning a non-null entity; exceptions from
            // Add are not caught and reach the caller.
            var added = _userOperationClaimRepository.Add(claim);
            if (added!=null)
            {
                return new ServiceResult<UserOperationClaim> { Success = true, Data = added };
            }
            else
            {
                return new ServiceResult<UserOperationClaim> { Success = false, Message = "Failed to add UserOperationClaim." };
            }
        }

        public void Delete(UserOperationClaim claim)
        {
           _userOperationClaimRepository.Delete(claim);
        }

        public ServiceResult<List<UserOperationClaim>> GetList()
        {
            var list = _userOperationClaimRepository.GetList().ToList();
            if (list.Any())
            {
                return new ServiceResult<List<UserOperationClaim>> { Success = true, Data = list };
            }
            else
            {
                // Unlike the success branch's data, this empty list is created here so callers can
                // iterate Data even when Success is false.
                return new ServiceResult<List<UserOperationClaim>> { Data= new List<UserOperationClaim>(), Success = false, Message = "No UserOperationClaims found." };
            }
        }
    }
}
