/*
 * Contract for PageType entities: add, update, delete by id and the full and active lists run
 * asynchronously, while GetById is synchronous and returns the entity unwrapped.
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
