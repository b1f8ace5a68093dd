/*
 * Declares PageType management. All members are asynchronous except GetById, which returns a bare
 * PageType without a ServiceResult wrapper.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageTypeService
    {
        Task<ServiceResult<PageType>> Add(PageType PageType);
        Task<ServiceResult<bool>> Delete(int id);
        Task<ServiceResult<List<PageType>>> GetActivePageTypes();
        PageType GetById(int id);
        Task<ServiceResult<List<PageType>>> GetList();
        Task<ServiceResult<PageType>> Update(PageType PageType);
    }
}
