/*
 * Supplies GenericRepository behaviour for User over DashboardContext as IUserRepository, adding
 * nothing.
 */
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;


namespace Dashboard.Backend.BLL.Repositories;

public class UserRepository : GenericRepository<User, DashboardContext>,IUserRepository
{

}
