/*
 * Contract for FileType entities: add, update, delete, text search, lookup by id or by a parent id
 * paired with an id, and listing of sub folders under an id, each wrapped in ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileTypeService
    {
        ServiceResult<DAL.Entity.FileType> Add(DAL.Entity.FileType entity);
        ServiceResult<DAL.Entity.FileType> Update(DAL.Entity.FileType entity);
        ServiceResult<DAL.Entity.FileType> Delete(DAL.Entity.FileType entity);
        ServiceResult<List<DAL.Entity.FileType>> Search(string searchKey);

        ServiceResult<DAL.Entity.FileType> GetById(int id);

        ServiceResult<DAL.Entity.FileType> GetByDataId(int parentId, int id);
        ServiceResult<List<DAL.Entity.FileType>> GetSubFolderList(int id);
    }
}
