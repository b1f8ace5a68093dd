/*
 * Contract for Form entities: add, update and delete by id run asynchronously, while lookup by id
 * and both list calls are synchronous.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFormService
    {
        Task<ServiceResult<Form>> Add(Form form);
        Task<ServiceResult<Form>> Update(Form form);
        Task<ServiceResult<bool>> Delete(int formId);
        ServiceResult<Form> GetById(int formId);
        ServiceResult<List<Form>> GetList();
        ServiceResult<List<Form>> GetListWithFormData();
        
    }
}
