/*
 * Declares storing one FormData record, reported as a plain bool, and listing the records that
 * match a required expression predicate.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFormDataService
    {
        bool AddFormData(FormData formData);
        ServiceResult<List<FormData>> GetList(Expression<Func<FormData, bool>> predicate);
    }
}
