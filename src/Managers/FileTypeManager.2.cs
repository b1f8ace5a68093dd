/*
 * Manages folder records, called file types here, together with the matching directories on disk.
 * CreateFolder inserts the record first, then creates a directory named after the new record id
 * under the configured upload path, and then writes an audit log. DeleteFolder refuses while the
 * folder still has files or subfolders; otherwise it removes the record and then the directory.
 * EditFolder changes only the name and the slug flag, and logs a snapshot of the values before and
 * after the change. Errors from the disk step and from audit logging are caught and written to the
 * logger, so they do not change the result returned to the caller.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.IO;
using AutoMapper;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.DTO.Request.FileType;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;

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
        public FileTypeManager(IMapper mapper, IFileTypeService fileTypeService, ILogger<FileTypeManager> logger,
            IConfiguration configuration, ILogService logService, IFileService fileService)
        {
            _mapper = mapper;
            _fileTypeService = fileTypeService;
            _logger = logger;
            _configuration = configuration;
            _logService = logService;
            _fileService = fileService;
        }

        /// <summary>
        /// Returns success as soon as the database insert works. A directory or log failure
        /// afterwards leaves the record in place and still reports success.
        /// </summary>
        public GenericResponse<object> CreateFolder(FileTypeDto dto, int userId, HttpRequest httpRequest)
        {
            var result = new GenericResponse<object>();

            if (dto == null)
            {
                _logger.LogError("CreateFolder: istek gövdesi çözümlenemedi (dto null). UserId ={UserId}", userId);
                result.success = false;
                result.message = "İstek gövdesi okunamadı.";
                return result;
            }

            var name = dto.Name;
            if (string.IsNullOrWhiteSpace(name))
            {
                _logger.LogWarning("CreateFolder: klasör adı boş. UserId={UserId} ParentID={ParentID}",
                    userId, dto.ParentID);
                result.success = false;
                result.message = "Klasör adı boş olamaz.";
                return result;
            }

            // ParentID arrives as a string. "12" becomes 12, while an empty or non-numeric value
            // becomes null, which makes the folder top-level. The name is trimmed, so "  Docs " is
            // stored as "Docs".
            var fileType = new FileType
            {
                FLT_Name = name.Trim(),
                FLT_ParentID = int.TryParse(dto.ParentID, out var parentId) ? parentId : (int?)null,
                FLT_UseSlugPath = dto.UseSlugPath
            };

            var addResult = _fileTypeService.Add(fileType);
            // Both flags are checked because the next step reads the generated FLT_ID from
            // addResult.Data.
            if (!addResult.Success || addResult.Data == null)
            {
                _logger.LogError(
                    "CreateFolder: kayıt eklenemedi. Name={Name} ParentID={ParentID} UserId={UserId} Success={Success} DataNull={DataNull} Message={Message}",
                    fileType.FLT_Name, fileType.FLT_ParentID, userId, addResult.Success, addResult.Data == null, addResult.Message);
                result.success = false;
                result.message = "Dosya türü veritabanına eklenemedi.";
                return result;
            }

            // The directory on disk is named after this database id, so the insert must come
            // before the directory is created.
            var folderId = addResult.Data.FLT_ID;
            try
            {
                var uploadPathConfig = _configuration["BaseConfig:UploadPath"];
                if (string.IsNullOrWhiteSpace(uploadPathConfig))
                {
                    _logger.LogError(
                        "CreateFolder: BaseConfig:UploadPath tanımsız, fiziksel klasör oluşturulamadı. FolderId={FolderId} Name={Name}",
                        folderId, fileType.FLT_Name);
                }
                else
                {
                    // The setting may hold a comma-separated list. The first segment that is not
                    // blank is used, after trimming, so " ,/data/up ,/other" gives "/data/up".
                    var uploadPath = uploadPathConfig.Split(',').FirstOrDefault(p => !string.IsNullOrWhiteSpace(p))?.Trim();
                    if (string.IsNullOrWhiteSpace(uploadPath))
                    {
                        _logger.LogError(
                            "CreateFolder: BaseConfig:UploadPath boş segment içeriyor. Config={Config} FolderId={FolderId}",
                            uploadPathConfig, folderId);
                    }
                    else
                    {
                        // For example, "/data/up" and id 42 combine to "/data/up/42".
                        var physicalPath = Path.Combine(uploadPath, folderId.ToString());
                        if (!Directory.Exists(physicalPath))
                        {
                            Directory.CreateDirectory(physicalPath);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the disk step is only logged. The database record created
                // above is not rolled back.
                _logger.LogError(ex,
                    "CreateFolder: fiziksel klasör oluşturulamadı. FolderId={FolderId} Name={Name} UploadPath={UploadPath}",
                    folderId, fileType.FLT_Name, _configuration["BaseConfig:UploadPath"]);
            }

            try
            {
                // The audit entry records the new entity with no previous state. Its IP comes from
                // the current request.
                _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "ADD", folderId, true,
                    LogType.PAGE_CATEGORY_ADD, GenericHelper.GetIPAddress(httpRequest), null, fileType);
            }
            catch (Exception logEx)
            {
                _logger.LogError(logEx, "Dosya tipi ekleme logu eklenemedi. FolderId={FolderId}", folderId);
            }

            result.success = true;
            result.message = "Dosya türü başarıyla eklendi.";
            return result;
        }

        /// <summary>
        /// The checks run in a fixed order: a numeric id, an existing record, no files, no
        /// subfolders. Each early return sets only a message.
        /// </summary>
        public GenericResponse<object> DeleteFolder(string id, int userId, HttpRequest httpRequest)
        {
            var response = new GenericResponse<object>();

            if (!int.TryParse(id, out var folderId))
            {
                response.message = "Id geçerli bir sayı olmalıdır.";
                return response;
            }

            var selectedFolder = _fileTypeService.GetById(folderId);
            if (!selectedFolder.Success)
            {
                response.message = "Klasör bulunamadı";
                return response;
            }

            // A successful file lookup for this type id is taken to mean that the folder still
            // holds files, so deletion stops here.
            var folderItems = _fileService.GetListByTypeId(selectedFolder.Data.FLT_ID);
            if (folderItems.Success)
            {
                response.message = "Bu klasör boş değil, silmek için öncelikle içeriği silinmelidir.";
                return response;
            }

            // In the same way, a successful subfolder lookup means that child folders exist, and
            // deletion stops.
            var subFolders = _fileTypeService.GetSubFolderList(folderId);
            if (subFolders.Success)
            {
                response.message = "Bu klasör boş değil, silmek için öncelikle alt klasörler silinmelidir.";
                return response;
            }

            var deleteResult = _fileTypeService.Delete(selectedFolder.Data);
            if (deleteResult.Success)
            {
                // Unlike CreateFolder, this takes segment [0] exactly as written, without trimming
                // it or skipping blank segments.
                var uploadPath = _configuration["BaseConfig:UploadPath"]?.Split(',')[0];
                uploadPath = Path.Combine(uploadPath, selectedFolder.Data.FLT_ID.ToString());
                if (Directory.Exists(uploadPath))
                {
                    // This is a non-recursive delete, so only an empty directory can be removed.
                    Directory.Delete(uploadPath);
                }

                response.success = true;
                response.message = "Dosya türü başarıyla silindi.";
            }
            else
            {
                response.success = false;
                response.message = "Dosya türü veritabanından silinemedi.";
            }

            return response;
        }

        /// <summary>
        /// Looks up the record by dto.Id and changes it in place. For that reason, the old values
        /// are copied before any assignment.
        /// </summary>
        public GenericResponse<object> EditFolder(FileTypeDto dto, int userId, HttpRequest httpRequest)
        {
            var response = new GenericResponse<object>();
            var fileType = _fileTypeService.GetById(dto.Id).Data;

            if (fileType == null)
            {
                response.success = false;
                response.message = "Dosya türü bulunamadı.";
                return response;
            }

            // This copy is the "before" image for the audit log. Without it, both images would
            // show the new values, because fileType itself is mutated.
            var oldData = new FileType
            {
                FLT_ID = fileType.FLT_ID,
                FLT_Name = fileType.FLT_Name,
                FLT_ParentID = fileType.FLT_ParentID,
                FLT_DataID = fileType.FLT_DataID,
                FLT_UseSlugPath = fileType.FLT_UseSlugPath
            };

            // A blank or null name keeps the current name. Unlike CreateFolder, the new name is
            // stored without trimming.
            if (!string.IsNullOrWhiteSpace(dto.Name))
            {
                fileType.FLT_Name = dto.Name;
            }

            // UseSlugPath is nullable, and null means no change. This method never changes
            // ParentID.
            if (dto.UseSlugPath.HasValue)
            {
                fileType.FLT_UseSlugPath = dto.UseSlugPath;
            }

            var updateResult = _fileTypeService.Update(fileType);

            if (updateResult.Success)
            {
                response.success = true;
                response.message = "Dosya türü başarıyla güncellendi.";

                try
                {
                    // The response is already marked successful here, so a failure to write the
                    // log is only sent to the logger.
                    _logService.AddLog(userId.ToString(), "FLT_FILETYPE", "UPDATE", updateResult.Data.FLT_ID, true,
                        LogType.PAGE_CATEGORY_UPDATE, GenericHelper.GetIPAddress(httpRequest), oldData, updateResult.Data);
                }
                catch (Exception logEx)
                {
                    _logger.LogError(logEx, "Dosya tipi güncelleme logu eklenemedi.");
                }
            }
            else
            {
                response.success = false;
                response.message = "Dosya türü veritabanında güncellenemedi.";
            }

            return response;
        }
    }
}
