/*
 * Contract for file records and uploads. Add, update, delete, lookups, search and listing by type
 * id work on File entities wrapped in ServiceResult. UploadFile takes an ASP.NET Core IFormFile
 * with a target path and name and yields a string result asynchronously.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Admin.File;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices.JavaScript;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IFileService
    {
        ServiceResult<DAL.Entity.File> GetById(int fileId);

        /// <summary>
        /// The only asynchronous member; the file arrives as an IFormFile, and the path and name
        /// are passed separately.
        /// </summary>
        Task<ServiceResult<string>> UploadFile(IFormFile file, string uploadPath, string filename);

        ServiceResult<DAL.Entity.File> Delete(DAL.Entity.File file);

        ServiceResult<DAL.Entity.File> Add(DAL.Entity.File file);

        ServiceResult<DAL.Entity.File> Update(DAL.Entity.File file);

        ServiceResult<List<DAL.Entity.File>> GetList(Expression<Func<DAL.Entity.File, bool>> filter=null);

        ServiceResult<List<DAL.Entity.File>> Search(string searchKey);

        ServiceResult<List<DAL.Entity.File>> GetListByTypeId(int typeId);

        /// <summary>
        /// Returns a plain string rather than a ServiceResult.
        /// </summary>
        string ReserveNextNumberName();
    }
}
