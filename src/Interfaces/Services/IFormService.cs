/*
 * Declares Form management in which writes and deletion are asynchronous and reads are
 * synchronous. Delete takes an id rather than a Form entity.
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
