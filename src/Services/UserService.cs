/*
 * Provides user lookups and changes over a user repository, plus role and permission resolution
 * through the user-to-role link table. GetClaims and GetPermissions follow one pattern: collect
 * the claim IDs linked to the user, return an empty list if there are none, and otherwise filter
 * roles or role permissions by those IDs. Update and Delete turn repository exceptions into false,
 * while Add and the lookups let exceptions reach the caller. GetAllowedPages reads page IDs from a
 * JSON array stored on the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Claims;
using System.Text.Json;
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Models;


using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Services
{
    public class UserService:IUserService
    {
        private readonly IUserRepository _userRepository;
        private readonly IOperationClaimsRepository _operationClaimRepository;
        private readonly IUserOperationClaimRepository _userOperationClaimRepository;
        private readonly IUserPermissionRepository _userPermissionRepository;
        private readonly IRolePermissionRepository _rolePermissionRepository;

        public UserService(IUserRepository userRepository, IOperationClaimsRepository operationClaimRepository, IUserOperationClaimRepository userOperationClaimRepository, IRolePermissionRepository rolePermissionRepository)
        {
            this._userRepository= userRepository;
            this._operationClaimRepository= operationClaimRepository;
            this._userOperationClaimRepository= userOperationClaimRepository;
            this._rolePermissionRepository= rolePermissionRepository;
        }
        public List<OperationClaim> GetClaims(User user)
        {
            // The ID query is materialised with ToList first, so the second query tests membership
            // against an in-memory list.
            var userClaimIds = _userOperationClaimRepository.Table()
                .Where(uoc => uoc.UOC_UserID == user.USR_ID)
                .Select(uoc => uoc.UOC_OperationClaimID)
                .ToList();

            // A user with no links skips the second query; otherwise IDs such as [2, 5] return the
            // roles whose OC_ID is 2 or 5.
            if (userClaimIds.Count == 0)
            {
                return new List<OperationClaim>();
            }

            return _operationClaimRepository.Table().Where(oc => userClaimIds.Contains(oc.OC_ID)).ToList();
        }
        public List<int> GetAllowedPages(User user)
        {
            var pages = new List<int>();
            // A null or blank USR_Pages gives an empty list. Any other value is parsed as a JSON
            // int array, so "[3,7]" gives [3, 7], and text that is not valid JSON makes
            // JsonConvert throw.
            if (!string.IsNullOrWhiteSpace(user.USR_Pages))
                foreach (var page in JsonConvert.DeserializeObject<List<int>>(user.USR_Pages))
                {     
                    pages.Add(page);
                }
            return pages;
        }
        /// <summary>
        /// The filter, including a null default, is passed to the repository unchanged.
        /// </summary>
        public List<User> GetList( System.Linq.Expressions.Expression<Func<User, bool>> filter=null)
        {
            return _userRepository.GetList(filter).ToList();
        }
        public void Add(User user)
        {
           _userRepository.Add(user);
        }
        public bool Update(User user)
        {
            try
            {
                // Any exception becomes false, and its details are discarded.
                _userRepository.Update(user);
                return true;
            }
            catch (Exception ex)
            {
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
            catch (Exception ex)
            {
                return false;
            }
        
        }
        public User GetByMail(string email)
        {
           // Users with USR_Status -2 are excluded from email lookup; every other status still
           // matches.
           return _userRepository.Get(u => u.USR_Email == email && u.USR_Status != -2);
        }
        public ServiceResult<User> GetById(int userid)
        {
            var user = _userRepository.Get(u => u.USR_ID == userid);
            if (user != null)
            {
                return new ServiceResult<User> { Data = user, Success = true };
            }
            else
            {
                // A missing user yields a failure that carries the USER_NOT_FOUND error code along
                // with the message.
                return new ServiceResult<User> { Success = false, Message = "User not found", ErrorCode = "USER_NOT_FOUND" };
            }
        }
        public List<RolePermission> GetPermissions(User user)
        {
            var userClaimIds = _userOperationClaimRepository.Table()
                .Where(uoc => uoc.UOC_UserID == user.USR_ID)
                .Select(uoc => uoc.UOC_OperationClaimID)
                .ToList();


            if (userClaimIds.Count == 0)
            {
                return new List<RolePermission>();
            }

            // Returns every permission row whose ROLE_RoleId is among the user's claim IDs; for
            // example, IDs [2] return all rows with ROLE_RoleId 2.
            return _rolePermissionRepository.Table().Where(rp => userClaimIds.Contains(rp.ROLE_RoleId)).ToList();
        }

        public User GetByRefreshTokenHash(string refreshToken)
        {
            // The argument is compared directly with the stored USR_RefreshTokenHash, so callers
            // must pass the value in the same form in which it is stored.
            return _userRepository.Get(t => t.USR_RefreshTokenHash == refreshToken);
        }
    }
}
