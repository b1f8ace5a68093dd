/*
 * Declares reads of component types: a full list, one type by an optional filter, and direct
 * lookups by nullable id or id list. The direct lookups return entities with no ServiceResult
 * wrapper.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IComponentTypeService
    {
        ServiceResult<List<ComponentType>> GetList();
        ServiceResult<ComponentType> Get(Expression<Func<ComponentType, bool>>? filter = null);
        ComponentType GetComponentType(int? typeId);
        List<ComponentType> GetComponentTypeList(List<int?> typeIds);
    }
}
