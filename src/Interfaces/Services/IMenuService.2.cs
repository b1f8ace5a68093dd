/*
 * Contract for Menu entities: async list, sub-list by parent id, add, update, delete, copy and id
 * lookup, alongside synchronous lookups by slug or id and sub-menu listing.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IMenuService
{
    Task<ServiceResult<List<Menu>>> GetList();
    Task<ServiceResult<List<Menu>>> GetSubList(int parentId);
    Task<ServiceResult<Menu>> Add(Menu menu);
    Task<ServiceResult<Menu>> Update(Menu menu);
    Task<ServiceResult<bool>> Delete(Menu menu);
    /// <summary>
    /// The target parent id is nullable.
    /// </summary>
    Task<ServiceResult<Menu>> Copy(Menu item, int? parentId);
    Menu GetMenuBySlug(string slug);
    /// <summary>
    /// Status defaults to Active and order to Number when callers omit them.
    /// </summary>
    List<Menu> GetSubMenu(Menu menu, Enums.Status status = Enums.Status.Active, Enums.ListOrder order = Enums.ListOrder.Number);
    Task<ServiceResult<Menu>> GetByIdAsync(int menuId);
    ServiceResult<Menu> GetById(int menuId);
}
