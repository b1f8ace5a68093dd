/*
 * Manages page type records through the repository: lookups by id, a full list, an active-only
 * list, and add, update and soft delete. Each method makes one or two repository calls and wraps
 * the outcome in a ServiceResult. GetById is the exception: it returns the entity directly.
 * GetList has no exception handling, so repository errors reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Services
{
    public class PageTypeService : IPageTypeService
    {
        private readonly IPageTypeRepository _pageTypeRepository;
        public PageTypeService(
            IPageTypeRepository pageTypeRepository
            )
        {
            _pageTypeRepository = pageTypeRepository;
        }
        /// <summary>
        /// Synchronous lookup by PGT_ID. Whatever the repository returns for a missing id is passed
        /// straight back, with no ServiceResult around it.
        /// </summary>
        public PageType GetById(int id)
        {
            return _pageTypeRepository.Get(t => t.PGT_ID == id);
        }
        public async Task<ServiceResult<List<PageType>>> GetList()
        {
            ServiceResult<List<PageType>> response = new ServiceResult<List<PageType>>();
            var content = await _pageTypeRepository.GetListAsync(null);
            // An empty table is reported as failure: Success is false, Data is left at its default
            // and no message is set.
            if (content.Any())
            {
                response.Success = true;
                response.Data = content.ToList();
                return response;
            }
            else
            {
                response.Success = false;
                return response;
            }
        }
        public async Task<ServiceResult<List<PageType>>> GetActivePageTypes()
        {
            var response = new ServiceResult<List<PageType>>();
            try
            {
                // Only rows whose PGT_Status equals the integer value of Enums.Status.Active are
                // returned. Unlike GetList, an empty match still yields Ok with an empty list, and
                // exceptions become Fail with the exception message.
                var content = await _pageTypeRepository.GetListAsync(t => t.PGT_Status == (int)Enums.Status.Active);
                response = ServiceResult<List<PageType>>.Ok(content.ToList(), Messages.Success);
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<PageType>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        #region Basic CRUD Methods
        public async Task<ServiceResult<PageType>> Add(PageType PageType)
        {
            ServiceResult<PageType> result = new ServiceResult<PageType>();
            try
            {
                // Ok wraps the entity that AddAsync returns; any exception is turned into Fail
                // rather than thrown.
                result = ServiceResult<PageType>.Ok(await _pageTypeRepository.AddAsync(PageType), Messages.Success);
            }
            catch (Exception ex)
            {
                result = ServiceResult<PageType>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
        public async Task<ServiceResult<PageType>> Update(PageType PageType)
        {
            ServiceResult<PageType> result = new ServiceResult<PageType>();
            try
            {
                result = ServiceResult<PageType>.Ok(await _pageTypeRepository.UpdateAsync(PageType),Messages.Success);
            }
            catch (Exception ex) 
            { 
                result = ServiceResult<PageType>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
        public async Task<ServiceResult<bool>> Delete(int id)
        {
            ServiceResult<bool> response = new ServiceResult<bool>();
            try
            {
                var pageType = await _pageTypeRepository.GetAsync(t => t.PGT_ID == id);
                // A missing id returns Fail with Messages.ContentNotFound before any write is
                // attempted.
                if (pageType == null)
                {
                    return ServiceResult<bool>.Fail("PageType not found", Messages.ContentNotFound);
                }

                // The delete is soft: the row is kept, and only its PGT_Status is set to 0 and
                // saved through UpdateAsync, so the record can still be read through GetById and
                // GetList.
                pageType.PGT_Status = 0;
                await _pageTypeRepository.UpdateAsync(pageType);
                response = ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception ex)
            {
                response = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }
        #endregion
    }
}
