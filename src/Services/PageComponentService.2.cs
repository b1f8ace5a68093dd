/*
 * Wraps page component repository calls in ServiceResult objects. These calls add, update and
 * delete rows, look rows up by id, by component id or by a caller-supplied expression, and count
 * or project matches. No member catches exceptions, so repository errors propagate to the caller.
 * Lookups and lists report failure when nothing matches, and Add and Update judge success by a
 * non-null value from the repository.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;
namespace Dashboard.Backend.BLL.Services
{
    public class PageComponentService : IPageComponentService
    {
        private readonly IPageComponentRepository _pageComponentRepository;
        private readonly IComponentRepository _componentRepository;
        private readonly IMyMemoryCache _memoryCache;

        private readonly object lockerForCacheFile = new();
        public PageComponentService(IPageComponentRepository pageComponentRepository, IComponentRepository componentRepository, IMyMemoryCache memoryCache)
        {
            _pageComponentRepository = pageComponentRepository;
            _componentRepository = componentRepository;
            _memoryCache = memoryCache;
        }
        /// <summary>
        /// Success and Data are set only when the repository returns a non-null entity. Otherwise
        /// the result is returned as constructed, with no message.
        /// </summary>
        public ServiceResult<PageComponent> Add(PageComponent pageComponent)
        {
            var serviceResult = new ServiceResult<PageComponent>();
            var result = _pageComponentRepository.Add(pageComponent);
            if (result != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = result;
            }
            return serviceResult;
        }

        /// <summary>
        /// Reports success as soon as the repository call returns; only an exception signals
        /// failure.
        /// </summary>
        public ServiceResult<object> Delete(PageComponent pageComponent)
        {
            var serviceResult = new ServiceResult<object>();
            _pageComponentRepository.Delete(pageComponent);
            serviceResult.Success = true;
            return serviceResult;
        }

        public ServiceResult<PageComponent> Update(PageComponent pageComponent)
        {
            var serviceResult = new ServiceResult<PageComponent>();
            var result = _pageComponentRepository.Update(pageComponent);
            if (result != null)
            {
                serviceResult.Success = true;
                serviceResult.Data = result;
            }
            return serviceResult;

        }

        /// <summary>
        /// Hands the batch straight to the repository and reports nothing back.
        /// </summary>
        public void UpdateRange(IEnumerable<PageComponent> items)
        {
            _pageComponentRepository.UpdateRange(items);
        }

        #region Custom
        public ServiceResult<PageComponent> GetById(int id)
        {
            var result = _pageComponentRepository.Get(t => t.PCOM_ID == id);
            if (result != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = result,
                    Success = true
                };
            }
            return new ServiceResult<PageComponent>
            {
                Success = false
            };
        }

        /// <summary>
        /// Several rows can share a PCOM_ComponentID, as GetComponentUseCount counts them, but only
        /// the single row that the repository's Get yields is returned.
        /// </summary>
        public ServiceResult<PageComponent> GetByPcomComponentId(int pcomComponentId)
        {
            var result = _pageComponentRepository.Get(t => t.PCOM_ComponentID == pcomComponentId);
            if (result != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = result,
                    Success = true
                };
            }
            return new ServiceResult<PageComponent>
            {
                Success = false
            };
        }

        /// <summary>
        /// A null filter is forwarded as is, so what Get matches is left to the repository.
        /// </summary>
        public ServiceResult<PageComponent> GetByPredicate(Expression<Func<PageComponent, bool>>? filter = null)
        {
            var result = _pageComponentRepository.Get(filter);
            if (result != null)
            {
                return new ServiceResult<PageComponent>
                {
                    Data = result,
                    Success = true
                };
            }
            return new ServiceResult<PageComponent>
            {
                Success = false
            };
        }

        /// <summary>
        /// Counts only rows for this component whose PCOM_Status is above zero, so rows with
        /// statuses 0, 1 and 2 give a count of 2. Success is true even when the count is zero.
        /// </summary>
        public ServiceResult<int> GetComponentUseCount(int componentId)
        {
            var count = _pageComponentRepository.Table(t => t.PCOM_ComponentID == componentId && t.PCOM_Status > 0).Count();
            return new ServiceResult<int>
            {
                Data = count,
                Success = true
            };
        }

        /// <summary>
        /// When nothing matches, Success is false and Data holds an empty list, so callers can
        /// still iterate Data without a null check.
        /// </summary>
        public ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>>? filter = null)
        {
            var result = _pageComponentRepository.GetList(filter);
            if (result.Any())
            {
                return new ServiceResult<List<PageComponent>>
                {
                    Data = result.ToList(),
                    Success = true
                };
            }
            return new ServiceResult<List<PageComponent>>
            {
                Data = new List<PageComponent> { },
                Success = false,
                Message = "No data found"
            };
        }

        /// <summary>
        /// The filter and the projection both run inside the query through Select, so only the
        /// projected shape is materialised. Unlike GetList, no matches leave Data null, so callers
        /// must check Success before using Data.
        /// </summary>
        public ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>>? filter, Expression<Func<PageComponent, T>>? props)
        {
            var result = _pageComponentRepository.Table(filter).Select(props).ToList();
            if (result.Any())
            {
                return new ServiceResult<List<T>>
                {
                    Data = result.ToList(),
                    Success = true
                };
            }
            return new ServiceResult<List<T>>
            {
                Data = null,
                Success = false,
                Message = "No data found"
            };
        }
        #endregion
    }
}
