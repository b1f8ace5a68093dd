/*
 * Contract for Setting entities: lookups by id or name, full and parent-filtered lists, and add,
 * update and delete run asynchronously, while GetBySlug is synchronous and returns the entity
 * unwrapped.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface ISettingService
{
    Setting GetBySlug(string slug);
    Task<ServiceResult<Setting>> GetById(int settingId);
    Task<ServiceResult<Setting>> GetByName(string name);
    Task<ServiceResult<List<Setting>>> GetList();
    Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId);
    Task<ServiceResult<Setting>> Add(Setting setting);
    Task<ServiceResult<Setting>> Update(Setting setting);
    Task<ServiceResult<bool>> Delete(Setting setting);
}
