/*
 * Wraps container repository calls. Add, Delete and Update report Success true without inspecting
 * what the repository did, while the lookups set Success only when something is found.
 * GetListByPageIdAsync always returns a non-null list, which is empty when the page has no
 * containers. Get and GetListByPageIdAsync await the repository's async methods, and the rest are
 * synchronous.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Services
{
    public class ContainerService : IContainerService
    {
        private readonly IContainerRepository _containerRepository;
        public ContainerService(IContainerRepository containerRepository)
        {
            _containerRepository = containerRepository;
        }
        public ServiceResult<Container> Add(Container container)
        {
            Container addedContainer = _containerRepository.Add(container);
            // Success is set to true without checking the returned entity, so Data is whatever the
            // repository handed back.
            return new ServiceResult<Container>
            {
                Success = true,
                Data = addedContainer
            };

        }
        public ServiceResult<object> Delete(Container container)
        {
            _containerRepository.Delete(container);
            // Success is reported once the repository call returns, and no Data is attached.
            return new ServiceResult<object>
            {
                Success = true
            };
        }
        public async Task<ServiceResult<Container>> Get(Expression<Func<Container, bool>>? filter = null)
        {
            ServiceResult<Container> response = new();
            // The awaited lookup fills Data and Success only when a container matches the filter.
            Container container = await _containerRepository.GetAsync(filter);
            if (container != null)
            {
                {
                    response.Data = container;
                    response.Success = true;
                };
            }
            return response;
        }
        public ServiceResult<Container> GetById(int containerId)
        {
            ServiceResult<Container> result = new();
            // Only an exact CON_ID match fills the result.
            Container container = _containerRepository.Get(t => t.CON_ID == containerId);
            if (container != null)
            {
                result.Data = container;
                result.Success = true;
            }
            return result;
        }
        public List<Container> GetList(Expression<Func<Container, bool>>? filter = null)
        {
            // Returns entities directly with no ServiceResult wrapper.
            return _containerRepository.GetList(filter).ToList();
        }
        public async Task<ServiceResult<List<Container>>> GetListByPageIdAsync(int pageId)
        {
            ServiceResult<List<Container>> res = new();
            IList<Container> containers = await _containerRepository.GetListAsync(t => t.CON_PageID == pageId);
            // The null check covers a repository that returns no list at all, so that case and an
            // empty list both take the else branch.
            if (containers != null && containers.Any())
            {
                res.Data = containers.ToList();
                res.Success = true;
            }
            else
            {
                // With no containers, Success is not set, but Data is an empty list so callers can
                // iterate without a null check.
                res.Data = new List<Container>();
            }
            return res;
        }
        public ServiceResult<object> Update(Container container)
        {
            _containerRepository.Update(container);
            // As with Delete, Success is true unconditionally, and the repository's return value,
            // if any, is ignored.
            return new ServiceResult<object>
            {
                Success = true
            };
        }
    }
}
