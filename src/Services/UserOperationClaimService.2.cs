/*
 * Passes user-to-claim links through to the repository, wrapping the Add and GetList results in
 * ServiceResult while Delete returns nothing.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class UserOperationClaimService : IUserOperationClaimService
{
    private readonly IUserOperationClaimRepository _userOperationClaimRepository;

    public UserOperationClaimService(IUserOperationClaimRepository userOperationClaimRepository)
    {
        _userOperationClaimRepository = userOperationClaimRepository;
    }
    
    public ServiceResult<UserOperationClaim> Add(UserOperationClaim claim)
    {
        var result = _userOperationClaimRepository.Add(claim);
        // A null from the repository is treated as a failed insert and reported with a fixed
        // message and no data.
        if (result != null)
        {
            return new ServiceResult<UserOperationClaim>{Success = true,Data = result};
        }
        else
        {
            return new ServiceResult<UserOperationClaim>{Success = false,Message = "Failed to add UserOperationClaim."};
        }
    }

    public void Delete(UserOperationClaim claim)
    {
        _userOperationClaimRepository.Delete(claim);
    }

    public ServiceResult<List<UserOperationClaim>> GetList()
    {
        var result = _userOperationClaimRepository.GetList().ToList();
        
        // An empty table gives Success false but still sets Data to an empty list, so callers can
        // read Data without a null check and should not treat Success false alone as an error.
        if (result.Any())
        {
            return new ServiceResult<List<UserOperationClaim>>{Success = true,Data = result};
        }
        else
        {
            return new ServiceResult<List<UserOperationClaim>>{Data = new List<UserOperationClaim>(),Success = false,Message = "No UserOperationClaims found."};
        }
    }
}
