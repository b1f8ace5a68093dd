/*
 * Declares lookups for ComponentType: a wrapped full list, a wrapped single match by an optional
 * expression filter, and unwrapped lookups by a nullable id or a list of nullable ids.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IComponentTypeService
    {
        public ServiceResult<List<ComponentType>> GetList();

        public  ServiceResult<ComponentType> Get(Expression<Func<ComponentType, bool>> filter = null);
        ComponentType GetComponentType(int? typeId);
        List<ComponentType> GetComponentTypeList(List<int?> typeIds);
    }
}
