/*
 * Declares folder management over file types: create, edit and delete. Each takes the acting user
 * id and the HTTP request.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.FileType;
using Dashboard.Backend.BLL.DTO.Response;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.Interfaces.Managers;

public interface IFileTypeManager
{
    GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, HttpRequest httpRequest);
    GenericResponse<object> EditFolder(FileTypeDto dto, int userId, HttpRequest httpRequest);
    /// <summary>
    /// Deletion takes the folder id as a string, unlike the integer ids used for users here.
    /// </summary>
    GenericResponse<object> DeleteFolder(string id, int userId, HttpRequest httpRequest);
}
