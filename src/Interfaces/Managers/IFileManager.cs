/*
 * Uploads, deletes, renames, orders, lists and searches files for a given user. Only the two
 * upload calls are asynchronous, and every call that changes data also takes the HttpRequest.
 */
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.File;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IFileManager
    {
        Task<GenericResponse<object>> SoftUpload(int userid, FileViewModel vm, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        Task<GenericResponse<object>> UploadFile(int userid, FileViewModel vm, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> Delete(int userid, FileDeleteInput vm, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        GenericResponse<object> Rename(int userid, FileRenameInput vm, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        /// <summary>
        /// Moves a file according to a direction string, whereas SetOrder below gives it an
        /// explicit order number.
        /// </summary>
        GenericResponse<object> Reorder(int userid, int fileId, string direction, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        GenericResponse<object> SetOrder(int userid, int fileId, int order, Microsoft.AspNetCore.Http.HttpRequest httpRequest);

        GenericResponse<object> List(int userid, int id);

        GenericResponse<object> ListForPage(int userid, int id);

        GenericResponse<object> Search(int userid, string key);
    }
}
