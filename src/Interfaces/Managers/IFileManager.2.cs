/*
 * Declares file operations scoped to a user id: uploading, deleting, renaming, ordering, listing
 * and searching files. Both upload methods are asynchronous and take a FileViewModel. The changing
 * calls also take the HTTP request, while listing and search do not.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Request.File;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IFileManager
    {
        Task<GenericResponse<object>> SoftUpload(int userid, FileViewModel vm, HttpRequest httpRequest);
        Task<GenericResponse<object>> UploadFile(int userid, FileViewModel vm, HttpRequest httpRequest);
        GenericResponse<object> Delete(int userid, FileDeleteInput vm, HttpRequest httpRequest);
        GenericResponse<object> Rename(int userid, FileRenameInput vm, HttpRequest httpRequest);
        /// <summary>
        /// Reorder moves a file by a direction string, whereas SetOrder assigns an explicit order
        /// number.
        /// </summary>
        GenericResponse<object> Reorder(int userid, int fileId, string direction, HttpRequest httpRequest);
        GenericResponse<object> SetOrder(int userid, int fileId, int order, HttpRequest httpRequest);
        GenericResponse<object> List(int userid, int id);
        GenericResponse<object> ListForPage(int userid, int id);
        GenericResponse<object> Search(int userid, string key);
    }
}
