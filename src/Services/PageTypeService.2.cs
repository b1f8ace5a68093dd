/*
 * Exposes page-type records through the repository interface and wraps results in ServiceResult
 * with a Messages constant. Reads either return the full list (GetList) or only rows whose
 * PGT_Status is 1 (GetActivePageTypes). Delete is a soft delete: it sets PGT_Status to 0 and
 * saves, so a deleted row drops out of the active list but stays in the full list. GetById and
 * GetList have no exception handling, while the other async methods turn any exception into a
 * failed result carrying ex.Message.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Uygulama katmanı — IPageTypeRepository üzerinden iş kurallarını uygular;
    /// ServiceResult üretir; exception'ları biçimlendirir. DAL
    /// somut sınıfına bağımlı değil.
    /// </summary>
    public class PageTypeService : IPageTypeService
    {
        private readonly IPageTypeRepository _pageTypeRepository;
        public PageTypeService(IPageTypeRepository pageTypeRepository)
        {
            _pageTypeRepository=     pageTypeRepository;
        }
        /// <summary>
        /// Synchronous lookup by PGT_ID. Whatever the repository's Get returns is passed straight
        /// back, with no ServiceResult wrapper.
        /// </summary>
        public Dashboard.Backend.DAL.Entity.PageType GetById(int id)
        {
            return _pageTypeRepository.Get(t => t.PGT_ID==                   id);
        }

        public async Task<ServiceResult<List<PageType>>> GetList()
        {
            var response=   new     ServiceResult<List<PageType>>();
            // A null filter is handed to the repository, so this layer does not exclude inactive
            // rows.
            var paramsList=   await _pageTypeRepository.GetListAsync(null);
            // An empty list is reported as Success false with Data left unset, unlike
            // GetActivePageTypes, which returns Ok with an empty list.
            if (paramsList.             Any())
            {
                response.             Success= true;
                response.Data=paramsList.             ToList();
                return response;
            }
            response.Success= false;
            return                      response;
        }
        public async Task<ServiceResult<List<PageType>>> GetActivePageTypes()
        {
            var result=new ServiceResult<List<PageType>>();
            try
            {
                // Only status 1 counts as active, so rows set to 0 by Delete are left out.
                result=ServiceResult< List<PageType>>.Ok(
                    (await _pageTypeRepository.GetListAsync(t => t.PGT_Status==1)).ToList(), Messages.Success);
            }
            catch (Exception ex)
            {
                result=ServiceResult< List<PageType>>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
        public async Task<ServiceResult<PageType>> Add(PageType PageType)
        {
            var result=new ServiceResult<PageType>();
            try
            {
                // The entity returned by AddAsync, not the argument, becomes the result Data.
                var repo=await _pageTypeRepository.AddAsync(PageType);
                result=ServiceResult< PageType>.Ok(repo, Messages.Success);
            }
            catch (Exception ex)
            {
                result=ServiceResult< PageType>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
        public async Task<ServiceResult<PageType>> Update(PageType PageType)
        {
            var result=new ServiceResult<PageType>();
            try
            {
                result=ServiceResult< PageType>.Ok(
                    (await _pageTypeRepository.UpdateAsync(PageType)), Dashboard.
                        Backend.            BLL.
                        Constant.Messages            .Success);
            }
            catch (Exception ex)
            {
                result=ServiceResult< PageType>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
        public async Task<ServiceResult<bool>> Delete(int id)
        {
            var result=new ServiceResult<bool>();
            try
            {
                // The lookup comes first, so a missing id returns a ContentNotFound failure before
                // anything is written.
                var pageType=await _pageTypeRepository.GetAsync(t=>
                    t.           PGT_ID==    id);
                if (pageType==null)
                {
                    return ServiceResult< bool>.Fail("PageType not found",
                        Messages.ContentNotFound);
                }
                // The row is kept and only its status changes, which takes it out of
                // GetActivePageTypes. Deleting the same id twice succeeds both times, because the
                // row still exists.
                pageType.PGT_Status=0;
                await _pageTypeRepository.UpdateAsync(pageType);
                result=ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception ex)
            {
                result=ServiceResult<bool>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
    }
}
