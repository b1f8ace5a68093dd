/*
 * Declares storing uploaded files and CRUD and search over File records. Every record result is a
 * nullable value inside ServiceResult.
 */
using Dashboard.Backend.BLL.DTO.Response;
using File = Dashboard.Backend.DAL.Entity.File;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileService
    {
        ServiceResult<File?> GetById(int fileId);
        /// <summary>
        /// UploadFile takes the IFormFile, a target path and a file name, and returns a nullable
        /// string asynchronously.
        /// </summary>
        Task<ServiceResult<string?>> UploadFile(IFormFile file, string uploadPath, string filename);
        ServiceResult<File?> Delete(File file);
        ServiceResult<File?> Add(File file);
        ServiceResult<File?> Update(File file);
        ServiceResult<List<File>?> GetList(Expression<Func<File, bool>>? filter = null);
        ServiceResult<List<File>?> Search(string searchKey);
        ServiceResult<List<File>?> GetListByTypeId(int typeId);
        /// <summary>
        /// ReserveNextNumberName returns a plain string with no ServiceResult wrapper.
        /// </summary>
        string ReserveNextNumberName();
    }
}
