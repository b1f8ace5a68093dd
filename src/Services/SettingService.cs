/*
 * Exposes lookups and create, update and delete operations over a settings repository, mostly
 * returning results built by ServiceResult.Ok and ServiceResult.Fail with message constants. Each
 * async method wraps its repository call in try/catch and turns any exception into a Fail result
 * carrying the exception message, so callers receive failures as results rather than as thrown
 * errors. These methods are marked async but contain no await, so they run synchronously and hand
 * back completed tasks. GetBySlug differs: it returns the raw entity from the repository, with no
 * envelope and no exception handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class SettingService:ISettingService
    {

        private readonly ISettingRepository _settingRepository;
        public SettingService(ISettingRepository settingRepository)
        {
            _settingRepository = settingRepository;
        }

        /// <summary>
        /// Matches the slug against SET_Name, the same field GetByName uses, so both find the same
        /// row.
        /// </summary>
        public Setting GetBySlug(string slug)
        {
            return _settingRepository.Get(x => x.SET_Name == slug);

        }

        public async Task<ServiceResult<Setting>> GetById(int settingId)
        {
            // This empty result is replaced on every path before it is returned.
            var res = new ServiceResult<Setting>();
            try
            {
                var setting = _settingRepository.Get(x => x.SET_ID == settingId);
                if (setting == null)
                {
                    // A missing row gives Fail with the content-not-found constant, which is
                    // distinct from the error constant used when an exception is caught.
                    res = ServiceResult<Setting>.Fail("Setting bulunamadı", Constant.Messages.ContentNotFound);
                    return res;
                }

                res = ServiceResult<Setting>.Ok(setting, Constant.Messages.Success);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<Setting>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<Setting>> GetByName(string name)
        {
            var res = new ServiceResult<Setting>();
            try
            {
                var setting = _settingRepository.Get(x => x.SET_Name == name);
                if (setting == null)
                {
                    res = ServiceResult<Setting>.Fail("Setting bulunamadı", Constant.Messages.ContentNotFound);
                    return res;
                }

                res = ServiceResult<Setting>.Ok(setting, Constant.Messages.Success);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<Setting>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<List<Setting>>> GetList()
        {
            var res = new ServiceResult<List<Setting>>();
            try
            {
                // No status filter is applied here, and an empty table still gives Ok with an
                // empty list.
                res = ServiceResult<List<Setting>>.Ok(_settingRepository.GetList().ToList(), Constant.Messages.Success);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<List<Setting>>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<List<Setting>>> GetListByParentId(int parentId)
        {
            var res = new ServiceResult<List<Setting>>();
            try
            {
                // Keeps only children of parentId whose SET_Status is above zero; for example, a
                // child with status 1 is returned, but one with status 0 or -1 is not.
                res = ServiceResult<List<Setting>>.Ok(_settingRepository.GetList(x => x.SET_ParentID == parentId && x.SET_Status>0).ToList(), Constant.Messages.Success);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<List<Setting>>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<Setting>> Add(Setting setting)
        {
            var res = new ServiceResult<Setting>();
            try
            {
                // Data is the caller's own setting object, not a value returned by the repository.
                _settingRepository.Add(setting);
                res = ServiceResult<Setting>.Ok(setting, Constant.Messages.Added);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<Setting>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<Setting>> Update(Setting setting)
        {
            var res = new ServiceResult<Setting>();
            try
            {
                // The repository's return value is ignored, so Ok is reported whenever Update does
                // not throw.
                _settingRepository.Update(setting);
                res = ServiceResult<Setting>.Ok(setting, Constant.Messages.Update);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<Setting>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }

        public async Task<ServiceResult<bool>> Delete(Setting setting)
        {
            var res = new ServiceResult<bool>();
            try
            {
                // True is reported whenever Delete does not throw; any exception becomes a Fail
                // with the error constant.
                _settingRepository.Delete(setting);
                res = ServiceResult<bool>.Ok(true, Constant.Messages.Delete);
            }
            catch (System.Exception ex)
            {
                res = ServiceResult<bool>.Fail(ex.Message, Constant.Messages.Error);
            }

            return res;
        }
    }
}
