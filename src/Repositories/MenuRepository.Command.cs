/*
 * Runs a caller-supplied SQL script on a new DashboardContext created and disposed per call, and
 * reports the outcome in a ServiceResult instead of throwing.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using System;

namespace Dashboard.Backend.BLL.Repositories
{
    public partial class MenuRepository : GenericRepository<Menu, DashboardContext>, IMenuRepository
    {
        public ServiceResult<object> Command(string script)
        {
            var result = new ServiceResult<object>();

            using (var context = new DashboardContext())
            {
                try
                {
                    // The text runs exactly as given, with no parameters and no rewriting.
                    context.Database.ExecuteSqlRaw(script);
                    context.SaveChanges();

                    result.Success = true;
                    result.Message = "Command executed successfully.";
                    result.Data = null;
                }
                catch (Exception ex)
                {
                    // On failure, Message holds the exception text and Data holds the exception
                    // itself, while Success holds false.
                    result.Success = false;
                    result.Message = ex.Message;
                    result.Data = ex;
                }
            }

            return result;
        }
    }
}
