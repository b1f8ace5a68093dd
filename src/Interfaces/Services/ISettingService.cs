/*
 * Declares Setting management with asynchronous lookups by id, name and parent id, along with add,
 * update and delete. Only GetBySlug is synchronous, and it returns a bare Setting.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface ISettingService
    {
        Setting GetBySlug(string slug);
        Task<ServiceResult<Setting>> GetById(int settingId);
        Task<ServiceResult<Setting>> GetByName(string name);
        Task<ServiceResult<List<Setting>>> GetList();
        Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId);
        Task<ServiceResult<Setting>> Add(Setting setting);
        Task<ServiceResult<Setting>> Update(Setting setting);
        /// <summary>
        /// Delete reports its outcome as ServiceResult&lt;bool&gt; rather than returning the
        /// entity.
        /// </summary>
        Task<ServiceResult<bool>> Delete(Setting setting);
    }
}
