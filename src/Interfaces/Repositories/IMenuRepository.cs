/*
 * Extends the generic Menu repository with Command, which takes a script string and returns an
 * untyped ServiceResult.
 */
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IMenuRepository : IRepository<Menu>
    {
        ServiceResult<object> Command(string script);
    }
}
