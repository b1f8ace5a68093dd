/*
 * Handles user lookups and authorization queries over several repositories. GetClaims and
 * GetPermissions follow the same two steps. They first collect the user's operation claim IDs from
 * the link table, returning an empty list if there are none, then load the matching rows in a
 * second query. Writes go straight to the user repository, with Update and Delete turning any
 * exception into false. GetById alone wraps its result in ServiceResult.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services;

public class UserService : IUserService
{
    private readonly IUserRepository _userRepository;
    private readonly IOperationClaimsRepository _operationClaimRepository;
    private readonly IUserOperationClaimRepository _userOperationClaimRepository;
    private readonly IUserPermissionRepository _userPermissionRepository;
    private readonly IRolePermissionRepository _rolePermissionRepository;

    public UserService(
        IUserRepository userRepository, 
        IOperationClaimsRepository operationClaimRepository, 
        IUserOperationClaimRepository userOperationClaimRepository, 
        IRolePermissionRepository rolePermissionRepository
        ) 
    {
        _userRepository = userRepository;
        _operationClaimRepository = operationClaimRepository;
        _userOperationClaimRepository = userOperationClaimRepository;
        _rolePermissionRepository = rolePermissionRepository;
    }

    public List<OperationClaim> GetClaims(User user)
    {
        // Get the user's claims IDs from UserOperationClaims
        var userClaimIds = _userOperationClaimRepository.Table()
            .Where(uoc => uoc.UOC_UserID == user.USR_ID)
            .Select(uoc => uoc.UOC_OperationClaimID)
            .ToList();

        // The early return skips the second query when the user has no claim links.
        if (userClaimIds.Count == 0)
        {
            return new List<OperationClaim>(); // No claims if no IDs are found
        }

        // Fetch claims based on the IDs
        var claims = _operationClaimRepository.Table()
            .Where(oc => userClaimIds.Contains(oc.OC_ID))
            .ToList();

        return claims;
    }

    public List<int> GetAllowedPages(User user)
    {
        List<int> result = new List<int>();
        if (!string.IsNullOrWhiteSpace(user.USR_Pages))
        {
            // USR_Pages holds a JSON array of page IDs, so "[3,7]" yields 3 and 7; a null, empty
            // or whitespace value gives an empty list without any parsing.
            var pages = JsonConvert.DeserializeObject<List<int>>(user.USR_Pages);
            foreach (var page in pages)
            {
                result.Add(page);
            }
        }

        return result;
    }
    
    /// <summary>
    /// A null filter is passed on to the repository unchanged.
    /// </summary>
    public List<User> GetList(Expression<Func<User, bool>> filter = null)
    {

        var result = _userRepository.GetList(filter).ToList();

        return result;
    }

    public void Add(User user)
    {
        _userRepository.Add(user);
    }

    public bool Update(User user)
    {
        try
        {
            _userRepository.Update(user);
            return true;
        }
        catch (Exception e)
        {
            // The exception is dropped, so callers learn only that the update failed, not why.
            return false;
        }
    }

    public bool Delete(User user)
    {
        try
        {
            _userRepository.Delete(user);
            return true;
        }
        catch (Exception e)
        {
            return false;
        }
    }

    public User GetByMail(string email)
    {
        // Rows with USR_Status -2 are skipped, so such a user is not found by email.
        var user = _userRepository.Get(x => x.USR_Email == email && x.USR_Status != -2);
        return user;
    }

    public ServiceResult<User> GetById(int userid)
    {
        var result = _userRepository.Get(u => u.USR_ID == userid);
        if (result != null)
        {
            return new ServiceResult<User>{Data = result,Success = true};
        }
        else
        {
            // The ErrorCode lets callers branch on a missing user without parsing the message
            // text.
            return new ServiceResult<User>{Success = false,Message = "User not found",ErrorCode = "USER_NOT_FOUND"};
        }
    }

    /// <summary>
    /// The user's operation claim IDs are matched against ROLE_RoleId, so a role permission is
    /// returned when its role ID equals one of those claim IDs.
    /// </summary>
    public List<RolePermission> GetPermissions(User user)
    {
        // Get the user's claims IDs from UserOperationClaims
        var userClaimIds = _userOperationClaimRepository.Table()
            .Where(uoc => uoc.UOC_UserID == user.USR_ID)
            .Select(uoc => uoc.UOC_OperationClaimID)
            .ToList();

        if (userClaimIds.Count == 0)
        {
            return new List<RolePermission>(); // No claims if no IDs are found
        }

        // Fetch role permissions based on the IDs
        var claims = _rolePermissionRepository.Table()
            .Where(oc => userClaimIds.Contains(oc.ROLE_RoleId))
            .ToList();
        return claims;
    }
    
    public User GetByRefreshTokenHash(string refreshToken)
    {
        // The argument is compared to USR_RefreshTokenHash as given, with no hashing here, so
        // callers must pass the value in its stored form.
        var user = _userRepository.Get(t => t.USR_RefreshTokenHash == refreshToken);
        return user;
    }
}
