/*
 * Supplies GenericRepository behaviour for UserOperationClaim over DashboardContext as
 * IUserOperationClaimRepository, with no members of its own.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using System.Security.Claims;


namespace Dashboard.Backend.BLL.Repositories;



public class UserOperationClaimRepository:GenericRepository<UserOperationClaim,DashboardContext> , IUserOperationClaimRepository
{

}
