/*
 * Contract for FormData entries: adding one reports success as a bool, and listing needs a
 * predicate, which has no default here.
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
