/*
 * Declares create, update, delete, search and lookup operations for FileType entities.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileTypeService
    {
        ServiceResult<FileType> Add(FileType entity);
        ServiceResult<FileType> Update(FileType entity);
        ServiceResult<FileType> Delete(FileType entity);
        ServiceResult<List<FileType>> Search(string searchKey);
        ServiceResult<FileType> GetById(int id);
        /// <summary>
        /// GetByDataId takes a parent id together with an id, while GetSubFolderList takes a single
        /// id and returns a list.
        /// </summary>
        ServiceResult<FileType> GetByDataId(int parentId, int id);
        ServiceResult<List<FileType>> GetSubFolderList(int id);
    }
}
