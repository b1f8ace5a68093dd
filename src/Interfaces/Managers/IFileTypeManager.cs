/*
 * Creates, edits and deletes folders, which are stored as file types, and each call takes the
 * acting user's id and the HttpRequest.
 */
using Dashboard.Backend.BLL.DTO.Request.FileType;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IFileTypeManager
    {
        GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        GenericResponse<object> EditFolder(FileTypeDto dto, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
        /// <summary>
        /// The folder id arrives here as a string, while the other calls use int ids.
        /// </summary>
        GenericResponse<object> DeleteFolder(string id, int userId, Microsoft.AspNetCore.Http.HttpRequest httpRequest);
    }
}
