/*
 * Reads and writes page-component rows through a page-component repository. Rows are keyed by
 * PCOM_ID and reference a component through PCOM_ComponentID. The service also counts how many
 * non-inactive rows use a given component. Single-row lookups return either the row with Success
 * true or a failure with no data. List queries treat an empty result as a failure. No method
 * catches exceptions, so repository errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// PageComponent Service
    /// </summary>
    public class PageComponentService : IPageComponentService
    {
        private readonly IPageComponentRepository _pageComponentRepository;
        private readonly IComponentRepository _componentRepository;
        private readonly IMyMemoryCache _memoryCache;
        private readonly object lockerForCacheFile = new object();

        /// <summary>
        /// PageComponent Service
        /// </summary>
        public PageComponentService(
            IPageComponentRepository pageComponentRepository, 
            IComponentRepository componentRepository,
            IMyMemoryCache memoryCache)
        {
            _pageComponentRepository = pageComponentRepository;
            _componentRepository = componentRepository;
            _memoryCache = memoryCache;
        }

        /// <summary>
        /// Success is set only when the repository returns a row. Otherwise the response keeps its
        /// default values and no message.
        /// </summary>
        public ServiceResult<PageComponent> Add(PageComponent pageComponent)
        {
            var response = new ServiceResult<PageComponent>();
            var addedItem = _pageComponentRepository.Add(pageComponent);
            if (addedItem != null)
            {
                response.Success = true;
                response.Data = addedItem;
            }

            return response;
        }

        public ServiceResult<object> Delete(PageComponent pageComponent)
        {
            var response = new ServiceResult<object>();
            // Success is reported unconditionally once the repository call returns, so any failure
            // can only surface as an exception.
            _pageComponentRepository.Delete(pageComponent);
            response.Success = true;

            return response;
        }

        public ServiceResult<object> DeleteAll(List<PageComponent> pageComponents) => Remove(pageComponents);

        public ServiceResult<object> Remove(List<PageComponent> list)
        {
            list.ForEach(_pageComponentRepository.Delete);
            return new ServiceResult<object> { Success = true };
        }

        /// <summary>
        /// The page's top-level placed components.
        /// </summary>
        public ServiceResult<List<PageComponent>> GetPageParentPcoms(int pageId) => GetList(t => t.PCOM_PageID == pageId && t.PCOM_ParentID == null);

        public ServiceResult<PageComponent> Update(PageComponent pageComponent)
        {
            var response = new ServiceResult<PageComponent>();
            var updatedItem = _pageComponentRepository.Update(pageComponent);
            if (updatedItem != null)
            {
                response.Success = true;
                response.Data = updatedItem;
            }

            return response;
        }

        public void UpdateRange(IEnumerable<PageComponent> items)
        {
            // Passes the items straight through with no result wrapper, so an exception is the
            // only failure signal.
            _pageComponentRepository.UpdateRange(items);
        }

        public ServiceResult<PageComponent> GetById(int id)
        {
            PageComponent? pageComponent = _pageComponentRepository.Get(t => t.PCOM_ID == id);
            if (pageComponent != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = pageComponent,
                    Success = true
                };
            }

            return new ServiceResult<PageComponent>()
            {
                Success = false
            };

        }

        public ServiceResult<PageComponent> GetByPcomComponentId(int pcomComponentId)
        {
            // Several rows may share a component ID; the result is whichever single row the
            // repository's Get returns for that filter.
            PageComponent? pageComponent = _pageComponentRepository.Get(t => t.PCOM_ComponentID == pcomComponentId);
            if (pageComponent != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = pageComponent,
                    Success = true
                };
            }

            return new ServiceResult<PageComponent>
            {
                Success = false
            };
        }

        public ServiceResult<PageComponent> GetByPredicate(System.Linq.Expressions.Expression<Func<PageComponent, bool>> filter = null)
        {
            // The default null filter is passed to the repository unchanged, so its Get decides
            // what a null filter means.
            var result = _pageComponentRepository.Get(filter);

            if (result != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = result,
                    Success = true
                };
            }

            return new ServiceResult<PageComponent> { Success = false };
        }

        public ServiceResult<int> GetComponentUseCount(int componentId)
        {
            // Counts this component's rows whose status number is strictly greater than the
            // Inactive value, so inactive rows are never counted. The result is always a success,
            // including zero for an unused component.
            var data = _pageComponentRepository.Table(t => t.PCOM_ComponentID == componentId && t.PCOM_Status > (int)Enums.Status.Inactive).Count();

            return new ServiceResult<int>
            {
                Data = data,
                Success = true
            };
        }

        public ServiceResult<List<PageComponent>> GetList(System.Linq.Expressions.Expression<Func<PageComponent, bool>> filter = null)
        {
            var dbItems = _pageComponentRepository.GetList(filter);

            // When nothing matches, Data is an empty list rather than null, so callers can iterate
            // it even when Success is false.
            if (dbItems.Any())
            {
                return new ServiceResult<List<PageComponent>>
                {
                    Data = dbItems.ToList(),
                    Success = true
                };
            }

            return new ServiceResult<List<PageComponent>>
            {
                Data = new List<PageComponent>(),
                Success = false,
                Message = "No data found"
            };
        }

        public ServiceResult<List<T>> GetListWithType<T>(System.Linq.Expressions.Expression<Func<PageComponent, bool>> filter, System.Linq.Expressions.Expression<Func<PageComponent, T>> props)
        {
            // The projection is applied to the result of Table before ToList, so only the selected
            // shape is materialised. Unlike GetList, an empty result returns Data as null.
            var dbItems = _pageComponentRepository.Table(filter).Select(props).ToList();

            if (dbItems.Any())
            {
                return new ServiceResult<List<T>> { Data = dbItems.ToList(), Success = true };
            }

            return new ServiceResult<List<T>> { Data = null, Success = false, Message = "No data found" };
        }
    }
}
