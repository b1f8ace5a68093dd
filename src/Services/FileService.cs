/*
 * Manages stored file records and writes uploaded files to disk. Record operations pass straight
 * to the file repository and wrap its result in a ServiceResult. The read methods also load every
 * file type and attach each file's matching type and type name. An upload goes through
 * IsAllowedUpload, which checks size, extension and content type. It then picks a stored name,
 * either sanitized from the caller's name or a fresh GUID, checks that name's extension again and
 * writes the file into the upload directory. ReserveNextNumberName hands out numeric names from
 * 1000 upward under a lock that all instances share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Services;

public class FileService : IFileService
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileTypeRepository _fileTypeRepository;
    private readonly ILogger<FileService> _logger;

    public FileService(
        IFileTypeRepository fileTypeRepository,
        IFileRepository fileRepository,
        ILogger<FileService> logger)
    {
        _fileTypeRepository = fileTypeRepository;
        _fileRepository = fileRepository;
        _logger = logger;
    }

    /// <summary>
    /// Succeeds only when the repository returns a non-null entity, and that returned entity, not
    /// the argument, becomes Data.
    /// </summary>
    public ServiceResult<DAL.Entity.File> Add(DAL.Entity.File file)
    {
        var addedFile = _fileRepository.Add(file);
        if (addedFile != null)
        {
            return new ServiceResult<DAL.Entity.File>
            {
                Data = addedFile,
                Message = "File uploaded",
                Success = true
            };
        }

        return new ServiceResult<DAL.Entity.File>
        {
            Data = null,
            Message = "File upload failed",
            Success = false
        };
    }

    /// <summary>
    /// Reports success whenever the repository call returns without throwing. Nothing from the
    /// repository is inspected, and Data is always null.
    /// </summary>
    public ServiceResult<DAL.Entity.File> Delete(DAL.Entity.File file)
    {
        _fileRepository.Delete(file);
        return new ServiceResult<DAL.Entity.File>
        {
            Data = null,
            Message = "File deleted",
            Success = true
        };
    }

    public ServiceResult<DAL.Entity.File> GetById(int fileId)
    {
        // File types are loaded before the file itself. A missing or empty type table therefore
        // fails the call with "File types not found" even when the requested file exists.
        var fileTypes = _fileTypeRepository.GetList();
        if (fileTypes == null || fileTypes.Count == 0)
        {
            return new ServiceResult<DAL.Entity.File>
            {
                Data = null,
                Success = false,
                Message = "File types not found"
            };
        }

        var data = _fileRepository.Get(t => t.FL_ID == fileId);
        if (data != null)
        {
            // Both fields are filled from the same in-memory type list. A file whose FL_TypeID
            // matches no type gets null for each, not an error.
            data.TypeName = fileTypes.FirstOrDefault(x => x.FLT_ID == data.FL_TypeID)?.FLT_Name;
            data.FileType = fileTypes.FirstOrDefault(x => x.FLT_ID == data.FL_TypeID);
            return new ServiceResult<DAL.Entity.File>
            {
                Data = data,
                Success = true
            };
        }

        return new ServiceResult<DAL.Entity.File>
        {
            Data = null,
            Success = false,
            Message = "File not found"
        };
    }

    /// <summary>
    /// A null filter is passed on to the repository unchanged. Unlike GetById, this queries files
    /// first, so an empty result reports "Files not found" before the type table is checked.
    /// </summary>
    public ServiceResult<List<DAL.Entity.File>> GetList(
        System.Linq.Expressions.Expression<Func<DAL.Entity.File, bool>> filter = null)
    {
        var files = _fileRepository.GetList(filter).ToList();
        if (files == null || files.Count == 0)
        {
            return new ServiceResult<List<DAL.Entity.File>>
            {
                Data = null,
                Success = false,
                Message = "Files not found"
            };
        }

        var fileTypes = _fileTypeRepository.GetList();
        if (fileTypes == null || fileTypes.Count == 0)
        {
            return new ServiceResult<List<DAL.Entity.File>>
            {
                Data = null,
                Success = false,
                Message = "File types not found"
            };
        }

        // Fills in the same entity instances that go into Data, scanning the type list once per
        // field for each file.
        foreach (var file in files)
        {
            file.TypeName = fileTypes.FirstOrDefault(x => x.FLT_ID == file.FL_TypeID)?.FLT_Name;
            file.FileType = fileTypes.FirstOrDefault(x => x.FLT_ID == file.FL_TypeID);
        }

        return new ServiceResult<List<DAL.Entity.File>>
        {
            Data = files,
            Success = true
        };
    }

    /// <summary>
    /// Adds the same type details as GetList, but checks the type table before querying files. With
    /// both empty, the message is "File types not found".
    /// </summary>
    public ServiceResult<List<DAL.Entity.File>> GetListByTypeId(int typeId)
    {
        var fileTypes = _fileTypeRepository.GetList();
        if (fileTypes == null || fileTypes.Count == 0)
        {
            return new ServiceResult<List<DAL.Entity.File>>
            {
                Data = null,
                Success = false,
                Message = "File types not found"
            };
        }

        var files = _fileRepository.GetList(t => t.FL_TypeID == typeId).ToList();
        if (files == null || files.Count == 0)
        {
            return new ServiceResult<List<DAL.Entity.File>>
            {
                Data = null,
                Success = false,
                Message = "Files not found"
            };
        }

        foreach (var file in files)
        {
            file.TypeName = fileTypes.FirstOrDefault(x => x.FLT_ID == file.FL_TypeID)?.FLT_Name;
            file.FileType = fileTypes.FirstOrDefault(x => x.FLT_ID == file.FL_TypeID);
        }

        return new ServiceResult<List<DAL.Entity.File>>
        {
            Success = true,
            Data = files
        };
    }

    /// <summary>
    /// Matches names that contain searchKey and returns them without type details. An empty match
    /// is a failure, not an empty list.
    /// </summary>
    public ServiceResult<List<DAL.Entity.File>> Search(string searchKey)
    {
        var list = _fileRepository.GetList(t => t.FL_Name.Contains(searchKey)).ToList();
        if (list.Any())
        {
            return new ServiceResult<List<DAL.Entity.File>>
            {
                Data = list,
                Success = true
            };
        }

        return new ServiceResult<List<DAL.Entity.File>>
        {
            Data = null,
            Success = false,
            Message = "No files found"
        };
    }

    /// <summary>
    /// As in Add, success depends only on the repository returning a non-null entity.
    /// </summary>
    public ServiceResult<DAL.Entity.File> Update(DAL.Entity.File file)
    {
        var updatedFile = _fileRepository.Update(file);
        if (updatedFile != null)
        {
            return new ServiceResult<DAL.Entity.File>
            {
                Data = updatedFile,
                Message = "File updated",
                Success = true
            };
        }

        return new ServiceResult<DAL.Entity.File>
        {
            Data = null,
            Message = "File update failed",
            Success = false
        };
    }

    /// <summary>
    /// Returns a numeric name that no stored file uses yet, starting at 1000. The static lock makes
    /// callers in this process take turns. The last reserved number is remembered, so two calls
    /// never return the same value, even before the first caller saves a file under it.
    /// </summary>
    public string ReserveNextNumberName()
    {
        lock (_numberNameLock)
        {
            // Example: on the first call _lastReservedNumberName is 0, Math.Max gives 999 and the
            // candidate is 1000. If 1005 was reserved last, the candidate is 1006.
            var candidate = Math.Max(_lastReservedNumberName, 999) + 1;
            // The candidate falls below 1000 only when adding 1 to int.MaxValue wraps around, and
            // the range then restarts at 1000.
            if (candidate < 1000)
            {
                candidate = 1000;
            }

            // Each step is one repository query. Example: if files named "1000.pdf" and "1001"
            // exist, the loop checks 1000, 1001 and 1002 and settles on 1002.
            while (NumberNameExists(candidate))
            {
                candidate++;
            }

            _lastReservedNumberName = candidate;
            return candidate.ToString();
        }
    }

    /// <summary>
    /// A number counts as taken when a file name equals it exactly or starts with it followed by a
    /// dot. So 1000 is taken by "1000" or "1000.pdf" but not by "10000.pdf".
    /// </summary>
    private bool NumberNameExists(int number)
    {
        var name = number.ToString();
        var prefix = name + ".";

        return _fileRepository.GetList(f =>
            f.FL_Name == name ||
            f.FL_Name.StartsWith(prefix)).Any();
    }

    /// <summary>
    /// Lowercases the extension, using ".bin" if there is none, and strips every base-name
    /// character other than letters, digits, '-' and '_'. Path.GetFileNameWithoutExtension also
    /// drops any directory part. Example: "../My Report!.PDF" becomes "MyReport.pdf", and "!!!.txt"
    /// becomes "file.txt".
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var ext = Path.GetExtension(name).ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(ext))
        {
            ext = ".bin";
        }

        var baseName = Path.GetFileNameWithoutExtension(name);
        baseName = new string(baseName.Where(ch => char.IsLetterOrDigit(ch) || ch == '-' || ch == '_')
            .ToArray());

        if (string.IsNullOrWhiteSpace(baseName))
        {
            baseName = "file";
        }

        return baseName + ext;
    }

    /// <summary>
    /// Builds a name from a GUID in "N" format (32 hex digits, no hyphens) plus the original file's
    /// lowercased extension. It uses ".bin" when that extension is missing or the name is null.
    /// </summary>
    private static string GenerateGuidFileName(string originalFileName)
    {
        var ext = Path.GetExtension(originalFileName ?? string.Empty).ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(ext))
        {
            ext = ".bin";
        }

        return $"{Guid.NewGuid():N}{ext}";
    }

    /// <summary>
    /// Checks run in this order: the file is not empty, its extension is in AllowedExtensions, then
    /// its content type. A missing or application/octet-stream content type is accepted on the
    /// extension alone. Each rejection is logged.
    /// </summary>
    private bool IsAllowedUpload(IFormFile file)
    {
        if (file == null || file.Length == 0)
        {
            _logger.LogWarning("Upload reddedildi: dosya boş ya da null");
            return false;
        }

        var extension = Path.GetExtension(file.FileName ?? string.Empty).ToLowerInvariant();
        var contentType = (file.ContentType ?? string.Empty).Trim().ToLowerInvariant();

        if (!AllowedExtensions.Contains(extension))
        {
            _logger.LogWarning(
                "Upload reddedildi: uzantı izinli değil. FileName={FileName}, Extension={Extension}, ContentType={ContentType}",
                file.FileName,
                extension,
                contentType);
            return false;
        }

        if (string.IsNullOrEmpty(contentType) || contentType == "application/octet-stream")
        {
            return true;
        }

        // Ses/video uzantılarında audio/ ve video/ content-type değerleri kabul edilir.
        if (AudioVideoExtensions.Contains(extension))
        {
            // Of AudioVideoExtensions, only .mp3 is also in AllowedExtensions, so only .mp3
            // uploads reach this shortcut. For them any audio/ or video/ type passes; any other
            // type falls through to AllowedMimeTypes.
            if (contentType.StartsWith("audio/") || contentType.StartsWith("video/"))
            {
                return true;
            }
        }

        // The content type is matched against the whole list, not against the type that belongs to
        // the file's own extension.
        if (!AllowedMimeTypes.Contains(contentType))
        {
            _logger.LogWarning(
                "Upload reddedildi: content-type izinli değil. FileName={FileName}, Extension={Extension}, ContentType={ContentType}",
                file.FileName,
                extension,
                contentType);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the name the file was stored under, which can differ from both the upload's name and
    /// filename. Any exception turns into a generic failure result and is not logged.
    /// </summary>
    public async Task<ServiceResult<string>> UploadFile(IFormFile file, string uploadPath, string filename)
    {
        try
        {
            if (file == null) return new ServiceResult<string>
            {
                Data = null,
                Success = false,
                Message = "File is null"
            };

            if (!IsAllowedUpload(file))
            {
                return new ServiceResult<string>
                {
                    Data = null,
                    Success = false,
                    Message = "Bu dosya türü yüklenemez."
                };
            }

            // A caller-supplied name with no extension gets ".bin", which is not in
            // AllowedExtensions, so the next check rejects it. The stored extension need not match
            // the uploaded file's.
            var safeFileName = string.IsNullOrWhiteSpace(filename)
                ? GenerateGuidFileName(file.FileName)
                : SanitizeFileName(filename);

            // The stored name's extension must be on the list too, not only the uploaded file's.
            if (!AllowedExtensions.Contains(Path.GetExtension(safeFileName)))
            {
                return new ServiceResult<string>
                {
                    Data = null,
                    Success = false,
                    Message = "Bu dosya türü yüklenemez."
                };
            }

            // A relative upload path resolves against the process's current directory.
            // CreateDirectory does nothing if the folder already exists.
            var fullUploadDir = Path.GetFullPath(uploadPath);
            Directory.CreateDirectory(fullUploadDir);

            var filePath = Path.Combine(fullUploadDir, safeFileName);

            // FileMode.Create overwrites any existing file with the same name, and FileShare.None
            // keeps others from opening it during the write.
            await using (var filestream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                await file.CopyToAsync(filestream);
            }

            return new ServiceResult<string>
            {
                Data = safeFileName,
                Success = true
            };
        }
        catch (Exception)
        {
            return new ServiceResult<string>
            {
                Data = null,
                Success = false,
                Message = "Dosya yükleme sırasında hata oluştu. Lütfen daha sonra tekrar deneyiniz."
            };
        }
    }

    /// <summary>
    /// All three lookup sets compare case-insensitively, so ".PDF" and "Image/PNG" match as well.
    /// </summary>
    private static readonly HashSet<string> AllowedExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".png", ".gif", ".webp", ".svg",
        ".pdf", ".txt", ".zip", ".json",
        ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
        ".xml", ".csv", ".mp3"
    };

    private static readonly HashSet<string> AllowedMimeTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "image/jpeg", "image/png", "image/gif", "image/webp", "image/svg+xml",
        "application/pdf",
        "text/plain",
        "application/zip",
        "application/json",
        "application/msword",
        "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        "application/vnd.ms-excel",
        "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        "application/vnd.ms-powerpoint",
        "application/vnd.openxmlformats-officedocument.presentationml.presentation",
        "text/xml", "application/xml", "text/csv", 
        "audio/mpeg", "audio/mp3"
    };

    /// <summary>
    /// These are static, so every FileService instance in the process shares the lock and the last
    /// reserved number, and the number starts again from 0 when the process restarts.
    /// </summary>
    private static readonly object _numberNameLock = new object();
    private static int _lastReservedNumberName = 0;

    private static readonly HashSet<string> AudioVideoExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp3", ".mp4", ".wav", ".flac", ".ogg", ".aac", ".wma",
        ".avi", ".mov", ".wmv", ".flv", ".mkv", ".webm"
    };
}
