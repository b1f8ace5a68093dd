/*
 * Wraps a settings repository in lookups and writes that report outcomes through ServiceResult
 * instead of throwing. Most methods build a default result and call the repository once inside a
 * try. They then replace the result with Ok or Fail, and any exception becomes a Fail carrying its
 * message and Messages.Error. GetBySlug is the exception: it returns the raw entity with no
 * wrapping or catching. The methods marked async contain no await, so each runs synchronously and
 * returns a Task that is already complete.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services;

public class SettingService : ISettingService
{
    private readonly ISettingRepository _settingRepository;

    public SettingService(ISettingRepository settingRepository)
    {
        _settingRepository = settingRepository;
    }
    
    /// <summary>
    /// Matches the slug against SET_Name, the same column GetByName uses, but hands back the
    /// repository's result directly, so a miss or a repository exception reaches the caller
    /// unchanged.
    /// </summary>
    public Setting GetBySlug(string slug)
    {
        return _settingRepository.Get(x => x.SET_Name == slug);
    }

    public async Task<ServiceResult<Setting>> GetById(int settingId)
    {
        var result = new ServiceResult<Setting>();
        try
        {
            var setting = _settingRepository.Get(x => x.SET_ID == settingId);
            // A miss is reported as a failure with Messages.ContentNotFound, so callers can tell
            // an absent row from an exception, which gets Messages.Error instead.
            if (setting == null)
            {
                result = ServiceResult<Setting>.Fail("Setting bulunamadı", Messages.ContentNotFound);
                return result;
            }
            result = ServiceResult<Setting>.Ok(setting,Messages.Success);
        }
        catch (Exception e)
        {
            result = ServiceResult<Setting>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    public async Task<ServiceResult<Setting>> GetByName(string name)
    {
        var result = new ServiceResult<Setting>();
        try
        {
            var setting = _settingRepository.Get(x => x.SET_Name == name);
            if (setting == null)
            {
                result = ServiceResult<Setting>.Fail("Setting bulunamadı", Messages.ContentNotFound);
                return result;
            }
            result = ServiceResult<Setting>.Ok(setting,Messages.Success);
        }
        catch (Exception e)
        {
            result = ServiceResult<Setting>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    /// <summary>
    /// Returns every setting with no status filter, unlike GetListByParentId; ToList runs inside
    /// the try, so errors raised while enumerating are caught too.
    /// </summary>
    public async Task<ServiceResult<List<Setting>>> GetList()
    {
        var result = new ServiceResult<List<Setting>>();
        try
        {
            result = ServiceResult<List<Setting>>.Ok(_settingRepository.GetList().ToList(),Messages.Success);
        }
        catch (Exception e)
        {
            result = ServiceResult<List<Setting>>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    public async Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId)
    {
        var result = new ServiceResult<List<Setting>>();
        try
        {
            // Only children whose SET_Status is positive are kept, so rows with status 0 or below
            // are left out; a parent with no matching children yields Ok with an empty list.
            result = ServiceResult<List<Setting>>.Ok(_settingRepository.GetList(x => x.SET_ParentID == parentId && x.SET_Status > 0).ToList(),Messages.Success);
        }
        catch (Exception e)
        {
            result = ServiceResult<List<Setting>>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    public async Task<ServiceResult<Setting>> Add(Setting setting)
    {
        var result = new ServiceResult<Setting>();
        try
        {
            // Ok returns the same instance that was passed in, not a copy read back from the
            // repository.
            _settingRepository.Add(setting);
            result = ServiceResult<Setting>.Ok(setting,Messages.Added);
        }
        catch (Exception e)
        {
            result = ServiceResult<Setting>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    public async Task<ServiceResult<Setting>> Update(Setting setting)
    {
        var result = new ServiceResult<Setting>();
        try
        {
            _settingRepository.Update(setting);
            result = ServiceResult<Setting>.Ok(setting,Messages.Update);
        }
        catch (Exception e)
        {
            result = ServiceResult<Setting>.Fail(e.Message,Messages.Error);
        }
        return result;
    }

    public async Task<ServiceResult<bool>> Delete(Setting setting)
    {
        var result = new ServiceResult<bool>();
        try
        {
            _settingRepository.Delete(setting);
            result = ServiceResult<bool>.Ok(true,Messages.Delete);
        }
        catch (Exception e)
        {
            result = ServiceResult<bool>.Fail(e.Message,Messages.Error);
        }
        return result;
    }
}
