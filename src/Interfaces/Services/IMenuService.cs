/*
 * Declares Menu management. List, sub-list, add, update, delete and copy are asynchronous, while
 * the lookups by slug, id and sub-menu are synchronous.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IMenuService
    {
        Task<ServiceResult<List<Menu>>> GetList();
        Task<ServiceResult<List<Menu>>> GetSubList(int parentId);
        Task<ServiceResult<Menu>> Add(Menu menu);
        Task<ServiceResult<Menu>> Update(Menu menu);
        Task<ServiceResult<bool>> Delete(Menu menu);
        /// <summary>
        /// Copy takes the menu to copy and a nullable parent id.
        /// </summary>
        Task<ServiceResult<Menu>> Copy(Menu item, int? parentId);
        Menu GetMenuBySlug(string slug);
        /// <summary>
        /// When the caller omits these arguments, GetSubMenu uses Status.All and
        /// ListOrder.OrderDESC.
        /// </summary>
        List<Menu> GetSubMenu(Menu menu, Enums.Status status = Enums.Status.All, Enums.ListOrder order = Enums.ListOrder.OrderDESC);
        ServiceResult<Menu> GetById(int menuId);
        Task<ServiceResult<Menu>> GetByIdAsync(int menuId);
    }
}
