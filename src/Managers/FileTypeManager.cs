/*
 * Creates, deletes and edits folder records (FileType entities) through IFileTypeService, and
 * mirrors creation and deletion on disk as a directory named after the record ID under the first
 * BaseConfig:UploadPath entry. Each public method reports validation and service failures as a
 * GenericResponse. The database step comes first, and the disk step runs only after it succeeds.
 * Create and edit also write an audit entry through ILogService, and any error from that logging
 * is caught and sent to ILogger so it never changes the response. Deletion refuses a folder that
 * still has files or subfolders.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Request.FileType;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Linq;


namespace Dashboard.Backend.BLL.Managers
{
    public class FileTypeManager : IFileTypeManager
    {

        private readonly IMapper _mapper;

        private readonly IFileTypeService _fileTypeService;
        private readonly IFileService _fileService;


        private readonly ILogger<FileTypeManager> _logger;


        private readonly ILogService _logService;


        private readonly IConfiguration _configuration;

        public FileTypeManager(IMapper mapper, IFileTypeService fileTypeService, ILogger<FileTypeManager> logger, IConfiguration configuration, ILogService logService, IFileService fileService)
        {
            _mapper = mapper;
            _fileTypeService = fileTypeService;
            _logger = logger;
            _configuration = configuration;
            _logService = logService;
            _fileService = fileService;
        }

        /// <summary>
        /// Validates the body, inserts the record, then creates its directory. A failed directory
        /// step is only logged, so the call still reports success once the row exists. userId and
        /// httpRequest are used only for logging and the audit entry.
        /// </summary>
        public GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, HttpRequest httpRequest)
        {
            GenericResponse<object> resp = new GenericResponse<object>();

            if (dto == null)
            {
                _logger.LogError("CreateFolder: istek gövdesi çözümlenemedi (dto null). UserId ={UserId}",
                    userId);
                resp.success = false;
                resp.message = "İstek gövdesi okunamadı.";
                return resp;
            }

            if (string.IsNullOrWhiteSpace(dto.Name))
            {
                _logger.LogWarning(
                    "CreateFolder: klasör adı boş. UserId={UserId} ParentID={ParentID}",
                    userId, dto.ParentID);
                resp.success = false;
                resp.message = "Klasör adı boş olamaz.";
                return resp;
            }

            // The name is trimmed before saving. ParentID arrives as text, so null, empty or
            // non-numeric input such as "abc" gives a record with no parent, while "12" gives
            // parent 12.
            DAL.Entity.FileType newFileType = new DAL.Entity.FileType()
            {
                FLT_Name = dto.Name.Trim(),
                FLT_ParentID = int.TryParse(dto.ParentID, out int parsed) ? parsed : (int?)null,
                FLT_UseSlugPath = dto.UseSlugPath
            };

            var addResult = _fileTypeService.Add(newFileType);

            // Both checks are required because the directory name below is taken from
            // addResult.Data.FLT_ID.
            if (!addResult.Success || addResult.Data == null)
            {
                _logger.LogError(
                    "CreateFolder: kayıt eklenemedi. Name={Name} ParentID={ParentID} UserId={UserId} Success={Success} DataNull={DataNull} Message={Message}",
                    newFileType.FLT_Name, newFileType.FLT_ParentID, userId,
                    addResult.Success, addResult.Data == null, addResult.Message);
                resp.success = false;
                resp.message = "Dosya türü veritabanına eklenemedi.";
                return resp;
            }

            int folderId = addResult.Data.FLT_ID;

            try
            {
                // The setting may list several comma-separated paths, and only the first non-blank
                // one is used, so " ,/data/a,/data/b" resolves to "/data/a".
                var rootPath = _configuration["BaseConfig:UploadPath"];
                if (string.IsNullOrWhiteSpace(rootPath))
                {
                    _logger.LogError(
                        "CreateFolder: BaseConfig:UploadPath tanımsız, fiziksel klasör oluşturulamadı. FolderId={FolderId} Name={Name}",
                        folderId, newFileType.FLT_Name);
                }
                else
                {
                    var basePath = rootPath
                        .Split(',')
                        .FirstOrDefault(p => !string.IsNullOrWhiteSpace(p))?
                        .Trim();

                    if (string.IsNullOrWhiteSpace(basePath))
                    {
                        _logger.LogError(
                            "CreateFolder: BaseConfig:UploadPath boş segment içeriyor. Config={Config} FolderId={FolderId}",
                            rootPath, folderId);
                    }
                    else
                    {
                        // The directory is named by the numeric record ID, so ID 42 under /data/a
                        // becomes /data/a/42. DeleteFolder rebuilds the same path from the record
                        // ID.
                        var folderPath = Path.Combine(basePath, folderId.ToString());
                        if (!Directory.Exists(folderPath))
                        {
                            Directory.CreateDirectory(folderPath);
                        }
                    }
                }
            }
            catch (Exception fsEx)
            {
                // File-system errors end here. The database row already exists and is not rolled
                // back, so the response below still reports success.
                _logger.LogError(fsEx,
                    "CreateFolder: fiziksel klasör oluşturulamadı. FolderId={FolderId} Name={Name} UploadPath={UploadPath}",
                    folderId, newFileType.FLT_Name, _configuration["BaseConfig:UploadPath"]);
            }

            try
            {
                // Records the new entity as the new value, with no old value, under the FolderAdd
                // type.
                _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "ADD", folderId, true,
                    Enums.LogType.FolderAdd, GenericHelper.GetIPAddress(httpRequest), null, newFileType);
            }
            catch (Exception logEx)
            {
                _logger.LogError(logEx,
                    "Dosya tipi ekleme logu eklenemedi. FolderId={FolderId}", folderId);
            }

            resp.success = true;
            resp.message = "Dosya türü başarıyla eklendi.";

            return resp;
        }

        /// <summary>
        /// Removes a folder only when it is empty. The id must parse, the record must exist, and
        /// neither the file lookup nor the subfolder lookup may report success. The row is deleted
        /// before the directory.
        /// </summary>
        public GenericResponse<object> DeleteFolder(string id, int userId, HttpRequest httpRequest)
        {

            GenericResponse<object> resp = new GenericResponse<object>();

            var idParsed = int.TryParse(id, out var foundId);
            if (!idParsed)
            {

                resp.message = "Id geçerli bir sayı olmalıdır.";
                return resp;
            }

            var selecteditem = _fileTypeService.GetById(foundId);
            if (!selecteditem.Success)
            {
                resp.message = "Klasör bulunamadı";
                return resp;
            }

            // A successful file lookup for this type ID is taken to mean the folder still holds
            // files, so deletion stops here.
            if (_fileService.GetListByTypeId(selecteditem.Data.FLT_ID).Success)
            {
                resp.message = "Bu klasör boş değil, silmek için öncelikle içeriği silinmelidir.";
                return resp;
            }

            if (_fileTypeService.GetSubFolderList(foundId).Success)
            {
                resp.message = "Bu klasör boş değil, silmek için öncelikle alt klasörler silinmelidir.";

                return resp;
            }


            var result = _fileTypeService.Delete(selecteditem.Data);
            if (result.Success)
            {

                // Uses the first comma-separated UploadPath entry as written, with the record ID
                // as the directory name, following the layout CreateFolder uses.
                string physicalPath = _configuration["BaseConfig:UploadPath"]?.Split(',')[0];
                physicalPath = Path.Combine(physicalPath, selecteditem.Data.FLT_ID.ToString());

                if (Directory.Exists(physicalPath))
                {
                    // Without the recursive flag, Directory.Delete removes only an empty
                    // directory.
                    Directory.Delete(physicalPath);
                }

                resp.success = true;
                resp.message = "Dosya türü başarıyla silindi.";
            }
            else
            {

                resp.success = false;
                resp.message = "Dosya türü veritabanından silinemedi.";
            }

            return resp;


        }

        /// <summary>
        /// Loads the record by dto.Id, applies only the fields that were supplied, saves it, and
        /// audits the change with a snapshot of the previous values. ParentID is not touched here,
        /// so an edit never moves a folder.
        /// </summary>
        public GenericResponse<object> EditFolder(FileTypeDto dto, int userId, HttpRequest httpRequest)
        {

            GenericResponse<object> resp = new GenericResponse<object>();

            var getResult = _fileTypeService.GetById(dto.Id);
            var selectedItem = getResult.Data;

            if (selectedItem == null)
            {
                resp.success = false;
                resp.message = "Dosya türü bulunamadı.";
                return resp;
            }

            // A separate copy is needed because selectedItem is changed in place below. Without
            // the copy, the audit entry's old and new values would show the same fields.
            DAL.Entity.FileType oldValue = new DAL.Entity.FileType()
            {
                FLT_ID = selectedItem.FLT_ID,
                FLT_Name = selectedItem.FLT_Name,
                FLT_ParentID = selectedItem.FLT_ParentID,
                FLT_DataID = selectedItem.FLT_DataID,
                FLT_UseSlugPath = selectedItem.FLT_UseSlugPath
            };


            // A blank name keeps the current name. Unlike CreateFolder, a supplied name is saved
            // without trimming.
            if (!string.IsNullOrWhiteSpace(dto.Name))
                selectedItem.FLT_Name = dto.Name;
            if (dto.UseSlugPath.HasValue)
                selectedItem.FLT_UseSlugPath = dto.UseSlugPath.Value;

            ServiceResult<DAL.Entity.FileType> updateResult = _fileTypeService.Update(selectedItem);

            if (updateResult.Success)
            {
                resp.success = true;
                resp.message = "Dosya türü başarıyla güncellendi.";

                // Success is set before logging, so a failed audit write cannot turn the response
                // into an error.
                try
                {
                    _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "UPDATE", updateResult.Data.FLT_ID, true,
                        Enums.LogType.FolderUpdate, GenericHelper.GetIPAddress(httpRequest), oldValue, updateResult.Data);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Dosya tipi güncelleme logu eklenemedi.");
                }
            }
            else
            {
                resp.success = false;
                resp.message = "Dosya türü veritabanında güncellenemedi.";
            }

            return resp;
        }
    }
}
