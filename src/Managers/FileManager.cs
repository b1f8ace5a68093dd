/*
 * Manages uploaded files stored on disk, each recorded as a row tied to a folder. Folders can be
 * tied to a page, a menu or a component. Every upload writes the same file to each comma-separated
 * root in the UploadPath setting and then adds one row whose FL_Link is relative to that root.
 * Listing reads file sizes and image dimensions back from disk. Manual ordering renumbers all
 * active files in a folder so their FL_Order values run 1..n. Delete, rename, reorder and upload
 * failures go to the audit log through the log service.
 */
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.DTO.Request.File;
using Microsoft.AspNetCore.Http;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Configuration;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using SixLabors.ImageSharp;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.DAL.Enums;
using Newtonsoft.Json;
using File = Dashboard.Backend.DAL.Entity.File;

using Dashboard.Backend.BLL.Caching.Interface;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so each call works only on what the
    /// services and the file system return at that moment.
    /// </summary>
    public class FileManager : IFileManager
    {
        private readonly IConfiguration _configuration;
        private readonly IFileTypeService _fileTypeService;
        private readonly IMenuService _menuService;
        private readonly IComponentService _componentService;
        private readonly ILogService _logService;
        private readonly IFileService _fileService;
        private readonly IPageService _pageService;
        /// <summary>
        /// Only the page branch of SoftUpload uses the cache, to drop the container list cached for
        /// that page after a new file is added.
        /// </summary>
        private readonly IMyMemoryCache _memoryCache;
        public FileManager(IConfiguration configuration, IPageService pageService, IFileService fileService, IMyMemoryCache memoryCache, IMenuService menuService, IComponentService componentService, ILogService logService, IFileTypeService fileTypeService)
        {
            _configuration = configuration;
            _pageService = pageService;
            _fileService = fileService;
            _memoryCache = memoryCache;
            _menuService = menuService;
            _componentService = componentService;
            _logService = logService;
            _fileTypeService = fileTypeService;
        }

        /// <summary>
        /// Deletes the database row first and the disk file second. A row whose file is already
        /// gone from disk still counts as deleted and is still logged. If the row delete fails, the
        /// file is left untouched.
        /// </summary>
        public GenericResponse<object> Delete(int userid, FileDeleteInput input, HttpRequest httpRequest)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            ServiceResult<DAL.Entity.File> fileResult = _fileService.GetById(input.id);
            if (fileResult != null && fileResult.Data != null)
            {
                var deleteResult = _fileService.Delete(fileResult.Data);
                if (deleteResult.Success)
                {
                    string filePath;
                    // The disk path is built from the stored FL_Link under each UploadPath root,
                    // as List reads it, since every upload writes the file to every root. The file
                    // is removed only when the combine succeeds and the file exists, so a path that
                    // cannot be combined is skipped without an error.
                    foreach (var root in _configuration["BaseConfig:UploadPath"].Split(','))
                    {
                        if (SafePathHelper.TryCombine(root.Replace(Path.DirectorySeparatorChar + "uploads", ""), fileResult.Data.FL_Link, out filePath) && System.IO.File.Exists(filePath))
                        {
                            System.IO.File.Delete(filePath);
                        }
                    }
                    // The removed entity is passed as the "before" value with no "after" value, so
                    // the log keeps what was deleted.
                    _logService.AddLog(userid.ToString(), "FL_FILE", "DELETE", fileResult.Data.FL_ID, true, Enums.LogType.File, GenericHelper.GetIPAddress(httpRequest), fileResult.Data, null);
                    result.success = true;
                    result.message = "Dosya silindi";
                    return result;
                }
                else
                {
                    result.success = false;
                    result.message = "Dosya silinemedi";
                    return result;
                }
            }
            result.message = "Dosya bulunamadı";
            result.success = false;
            return result;
        }

        /// <summary>
        /// Returns the direct subfolders and files of folder id and adds size and image details to
        /// each file found on disk. Either list falls back to empty when its service call fails.
        /// </summary>
        public GenericResponse<object> List(int userid, int id)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            // Entries are trimmed and lower-cased, and they are later compared with
            // Path.GetExtension output. They must therefore include the dot: ".png" matches a file
            // "a.PNG", while "png" never matches anything.
            var allowedImageExtensions = _configuration["BaseConfig:AllowedImageExtensions"]?.Split(",", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim().ToLower()).ToList() ?? new List<string>();
            var folderList = _fileTypeService.GetSubFolderList(id);
            var fileList = _fileService.GetListByTypeId(id);
            // When both lookups fail, the call still reports success with two empty lists, so the
            // client can show an empty folder instead of an error.
            if (folderList.Success == false && fileList.Success == false)
            {
                result.data = new
                {
                    folderlist = new List<FileType>(),
                    filelist = new List<File>()
                };
                result.success = true;
                result.message = "Klasör veya dosya bulunamadı";
                return result;
            }
            var finalFolderList = folderList.Success ? folderList.Data : new List<FileType>();
            var finalFileList = fileList.Success ? fileList.Data : new List<File>();
            if (fileList.Success && fileList.Data != null)
            {
                foreach (var file in fileList.Data)
                {
                    string filePath;
                    if (SafePathHelper.TryCombine(_configuration["BaseConfig:UploadPath"].Replace(Path.DirectorySeparatorChar + "uploads", ""), file.FL_Link, out filePath) && System.IO.File.Exists(filePath))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        file.FileSize = fileInfo.Length;
                        var extension = System.IO.Path.GetExtension(filePath)?.ToLower();
                        // Image dimensions are read only for extensions listed in
                        // AllowedImageExtensions. Other files get a size but keep isImage unset.
                        if (!string.IsNullOrEmpty(extension) && allowedImageExtensions.Contains(extension))
                        {
                            try
                            {
                                // Image.Identify reads only the header for format and size, so
                                // large images are not fully decoded just to list them.
                                var imageInfo = Image.Identify(filePath);
                                if (imageInfo != null)
                                {
                                    file.height = imageInfo.Height;
                                    file.width = imageInfo.Width;
                                    file.isImage = true;
                                }
                            }
                            catch
                            {
                                // A file with an image extension whose content cannot be
                                // identified is reported as a non-image and does not fail the
                                // whole listing.
                                file.isImage = false;
                            }
                        }
                    }
                }
            }
            result.success = true;
            result.data = new
            {
                folderlist = finalFolderList,
                filelist = finalFileList
            };
            return result;
        }

        /// <summary>
        /// Finds the folder tied to page id under folder 1, the root that SoftUpload creates for
        /// page files. It returns that folder's subfolders and files, with sizes read from disk.
        /// </summary>
        public GenericResponse<object> ListForPage(int userid, int id)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            ServiceResult<FileType> folderResult = _fileTypeService.GetByDataId(1, id);
            if (folderResult.Success && folderResult.Data != null)
            {

                var folderList = _fileTypeService.GetSubFolderList(folderResult.Data.FLT_ID);
                var fileList = _fileService.GetListByTypeId(folderResult.Data.FLT_ID);

                // A failed file lookup returns with success left as the response default and the
                // "file not found" message, even though the folder exists.
                if (!fileList.Success)
                {
                    result.message = "Dosya bulunamadı";
                    return result;
                }


                foreach (var file in fileList.Data)
                {
                    string filePath;
                    if (SafePathHelper.TryCombine(_configuration["BaseConfig:UploadPath"].Split(',')[0].Replace(Path.DirectorySeparatorChar + "uploads", ""), file.FL_Link, out filePath) && System.IO.File.Exists(filePath))
                    {
                        FileInfo fileInfo = new FileInfo(filePath);
                        file.FileSize = fileInfo.Length;
                    }
                }

                result.data = new
                {
                    folderList = folderList.Data,
                    fileList = fileList.Data
                };

                result.success = true;
                return result;
            }
            result.success = false;
            result.message = "Klasör bulunamadı";
            return result;
        }

        /// <summary>
        /// Builds the working order for a folder, using only rows with FL_Status 1. Rows with no
        /// FL_Order sort last, and ties break by FL_ID. For example, IDs 7 (order 2), 8 (null) and
        /// 9 (order 1) give 9, 7, 8.
        /// </summary>
        private List<File> GetOrderedSiblings(int folderId)
        {
            return (_fileService.GetListByTypeId(folderId)?.Data ?? new List<File>())
                .Where(x => x.FL_Status == 1)
                .OrderBy(x => x.FL_Order ?? int.MaxValue)
                .ThenBy(x => x.FL_ID)
                .ToList();
        }

        /// <summary>
        /// Rewrites positions as 1..n in list order and updates only rows whose stored value
        /// differs. For example, after moving B above A in [A=1, B=2, C=3], B becomes 1 and A
        /// becomes 2, and C is not written.
        /// </summary>
        private void PersistOrder(List<File> ordered)
        {
            for (int i = 0; i < ordered.Count; i++)
            {
                int expected = i + 1;
                if (ordered[i].FL_Order != expected)
                {
                    ordered[i].FL_Order = expected;
                    _fileService.Update(ordered[i]);
                }
            }
        }

        /// <summary>
        /// Errors from the audit log are swallowed, so an order change that has already been saved
        /// is never reported as failed.
        /// </summary>
        private void LogReorder(int userid, int fileId, File file, HttpRequest httpRequest)
        {
            try
            {
                _logService.AddLog(userid.ToString(), "FL_FILE", "REORDER", fileId, true, Enums.LogType.File, GenericHelper.GetIPAddress(httpRequest), null, file);
            }
            catch { }
        }

        /// <summary>
        /// Swaps the file with its neighbour in the sorted sibling list and then renumbers the
        /// whole folder. This also fixes gaps, duplicates and nulls in the old FL_Order values.
        /// </summary>
        public GenericResponse<object> Reorder(int userid, int fileId, string direction, HttpRequest httpRequest)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            // Only the exact lowercase strings "up" and "down" are accepted. Anything else returns
            // before any database read.
            if (direction != "up" && direction != "down")
            {
                result.message = "Geçersiz yön";
                return result;
            }
            var fileResult = _fileService.GetById(fileId);
            var file = fileResult?.Data;
            if (file == null)
            {
                result.message = "Dosya bulunamadı";
                return result;
            }
            var ordered = GetOrderedSiblings(file.FL_TypeID);
            // A file that exists but is not active (FL_Status not 1) is absent from the sibling
            // list, so it is reported as not found.
            int currentIndex = ordered.FindIndex(x => x.FL_ID == fileId);
            if (currentIndex < 0)
            {
                result.message = "Dosya bulunamadı";
                return result;
            }
            int targetIndex = direction == "up" ? currentIndex - 1 : currentIndex + 1;
            // Moving the first file up or the last file down is a no-op. It reports success
            // without saving or logging.
            if (targetIndex < 0 || targetIndex >= ordered.Count)
            {
                result.success = true;
                result.message = "Sıra değişmedi";
                return result;
            }
            (ordered[currentIndex], ordered[targetIndex]) = (ordered[targetIndex], ordered[currentIndex]);
            // The swapped list is persisted as a whole, because positions are defined by list
            // index rather than by the old FL_Order values.
            PersistOrder(ordered);
            LogReorder(userid, fileId, file, httpRequest);
            result.success = true;
            result.message = "Sıra güncellendi";
            return result;
        }

        /// <summary>
        /// Moves the file to a 1-based position among its active siblings, shifting the files in
        /// between by one, and then renumbers the folder.
        /// </summary>
        public GenericResponse<object> SetOrder(int userid, int fileId, int order, HttpRequest httpRequest)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            var file = _fileService.GetById(fileId)?.Data;
            if (file == null)
            {
                result.message = "Dosya bulunamadı";
                return result;
            }
            var ordered = GetOrderedSiblings(file.FL_TypeID);
            int currentIndex = ordered.FindIndex(x => x.FL_ID == fileId);
            if (currentIndex < 0)
            {
                result.message = "Dosya bulunamadı";
                return result;
            }
            // Out-of-range positions are clamped rather than rejected. With 5 siblings, order 9
            // gives index 4 (last) and order 0 gives index 0 (first). The list holds at least the
            // moved file here, so the upper bound is never below zero.
            int targetIndex = Math.Clamp(order - 1, 0, ordered.Count - 1);
            // A position equal to the current one returns success without writing to the database
            // or the log.
            if (targetIndex == currentIndex)
            {
                result.success = true;
                result.message = "Sıra değişmedi";
                return result;
            }
            // Remove then insert, rather than swap: moving index 1 to index 3 in [A,B,C,D,E] gives
            // [A,C,D,B,E].
            var moved = ordered[currentIndex];
            ordered.RemoveAt(currentIndex);
            ordered.Insert(targetIndex, moved);
            PersistOrder(ordered);
            LogReorder(userid, fileId, file, httpRequest);
            result.success = true;
            result.message = "Sıra güncellendi";
            return result;
        }

        /// <summary>
        /// Changes only the display name FL_Name. The slug, link and disk file stay unchanged, so
        /// existing URLs keep working.
        /// </summary>
        public GenericResponse<object> Rename(int userid, FileRenameInput input, HttpRequest httpRequest)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            ServiceResult<DAL.Entity.File> fileResult = _fileService.GetById(input.id);
            if (fileResult != null && fileResult.Data != null)
            {
                // A copy taken before the name is changed, so the log keeps the old name.
                var oldFile = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(fileResult.Data));
                fileResult.Data.FL_Name = input.name;
                ServiceResult<DAL.Entity.File> updateFile = _fileService.Update(fileResult.Data);
                if (updateFile.Success)
                {
                    _logService.AddLog(userid.ToString(), "FL_FILE", "RENAME", fileResult.Data.FL_ID, true, Enums.LogType.File, GenericHelper.GetIPAddress(httpRequest), oldFile, updateFile.Data);
                    result.success = true;
                    result.message = "Dosya ismi güncellendi";
                }
                else
                {
                    result.message = "Dosya ismi güncellenemedi";
                }
            }
            else
            {
                result.message = "Dosya bulunamadı";
            }
            return result;
        }

        /// <summary>
        /// Runs the folder search and the file search independently and returns both result lists
        /// as they come back. The success flags of the two searches are not checked.
        /// </summary>
        public GenericResponse<object> Search(int userid, string key)
        {
            GenericResponse<object> result = new GenericResponse<object>();
            ServiceResult<List<FileType>> folderList = _fileTypeService.Search(key);
            ServiceResult<List<File>> fileList = _fileService.Search(key);
            result.data = new
            {
                folderList = folderList.Data,
                fileList = fileList.Data
            };
            result.success = true;
            return result;
        }

        /// <summary>
        /// Uploads a file into the folder of a page, menu or component, creating the fixed root
        /// folder (id 1, 2 or 3) and the per-item child folder on first use. The three branches
        /// differ only in root id, root name, the service that gives the child folder its title,
        /// and cache clearing. Any other dataType, or a missing file, ends in the "no file
        /// selected" response.
        /// </summary>
        public async Task<GenericResponse<object>> SoftUpload(int userid, FileViewModel vm, HttpRequest httpRequest)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            if (vm.dataType == "page" && vm.postedFile != null)
            {
                string returnUrl = "";
                string allUploadPath = _configuration["BaseConfig:UploadPath"];
                // The root row is added with an explicit FLT_ID and then re-read by that id, so
                // the fixed id must be kept when the row is stored.
                var mainfolder = _fileTypeService.GetById(1);
                if (mainfolder == null || mainfolder.Data == null)
                {
                    FileType folder = new FileType()
                    {
                        FLT_ID = 1,
                        FLT_Name = "Sayfa Dosyaları",
                    };
                    _fileTypeService.Add(folder);
                    mainfolder = _fileTypeService.GetById(1);
                }
                // The child folder is found by parent id plus dataID. dataID must have a value
                // here, because the null-forgiving access would otherwise throw.
                var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                if (pagefolder == null || pagefolder.Data == null)
                {
                    var page = _pageService.GetPageById(vm.dataID!.Value);
                    if (page != null)
                    {
                        FileType folder = new FileType()
                        {
                            FLT_Name = page.PAG_Title,
                            FLT_DataID = vm.dataID!.Value,
                            FLT_ParentID = mainfolder.Data.FLT_ID
                        };
                        _fileTypeService.Add(folder);
                        pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                    }
                    else
                    {
                        res.success = false;
                        res.message = "Sayfa Bulunamadı";
                        return res;
                    }
                }

                // The name is resolved before the duplicate check, because that check compares it
                // with the stored slugs.
                string targetSlug = ResolveUploadFileName(vm);
                // Only kept names are checked for clashes, because numbered names come from the
                // service and GUID names are random.
                if (vm.saveName)
                {
                    var existingFiles = _fileService.GetListByTypeId(pagefolder.Data.FLT_ID).Data;
                    if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                    {
                        res.success = false;
                        res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                        return res;
                    }
                }

                // The same file is written under every configured root. Network-share roots, which
                // start with two backslashes, get backslash separators, and others get forward
                // slashes.
                string[] finalUploadPaths = allUploadPath.Split(',');
                foreach (var singlePath in finalUploadPaths)
                {
                    string finalPath;
                    if (!singlePath.StartsWith("\\\\"))
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                    else
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                    // returnUrl keeps the result of the last successful write. The row is created
                    // if at least one root accepted the file, even when the other roots failed.
                    var result = await _fileService.UploadFile(vm.postedFile, finalPath, targetSlug);
                    if (result.Success)
                    {
                        returnUrl = result.Data;
                    }
                }

                // The link and the folder id come from the same root/child ids used for the disk
                // path, so List and ListForPage can find the file again from FL_Link.
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    var fileDb = new File
                    {
                        FL_Date = DateTime.Now,
                        FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                        FL_Name = targetSlug,
                        FL_Slug = returnUrl,
                        FL_Status = 1,
                        FL_TypeID = pagefolder.Data.FLT_ID
                    };
                    if (_fileService.Add(fileDb).Success)
                    {
                        res.success = true;
                        res.data = fileDb.FL_Link;
                        // Drops the cached container list for this page so the next read sees the
                        // new file.
                        _memoryCache.Remove($"containerlist_{vm.dataID}");
                        return res;
                    }
                }
                else
                {
                    res.success = false;
                    res.message = "Dosya yüklenemedi";
                    return res;
                }
            }
            else if (vm.dataType == "menu" && vm.postedFile != null)
            {
                string returnUrl = "";
                string allUploadPath = _configuration["BaseConfig:UploadPath"];
                // As in the page branch, mainfolder holds the fixed root (id 2) and pagefolder
                // holds the menu's own folder. The disk path and link are built as root then child.
                var mainfolder = _fileTypeService.GetById(2);
                if (mainfolder == null || mainfolder.Data == null)
                {
                    FileType folder = new FileType()
                    {
                        FLT_ID = 2,
                        FLT_Name = "Menu Dosyaları",
                    };
                    _fileTypeService.Add(folder);
                    mainfolder = _fileTypeService.GetById(2);
                }
                var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                if (pagefolder == null || pagefolder.Data == null)
                {
                    var menu = _menuService.GetById(vm.dataID!.Value);
                    if (menu?.Data != null)
                    {
                        FileType folder = new FileType()
                        {
                            FLT_Name = menu.Data.MNU_Title,
                            FLT_DataID = vm.dataID!.Value,
                            FLT_ParentID = mainfolder.Data.FLT_ID
                        };
                        _fileTypeService.Add(folder);
                        pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                    }
                    else
                    {
                        res.success = false;
                        res.message = "Menu bulunmadı";
                        return res;
                    }
                }

                string targetSlug = ResolveUploadFileName(vm);
                if (vm.saveName)
                {
                    var existingFiles = _fileService.GetListByTypeId(pagefolder.Data.FLT_ID).Data;
                    if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                    {
                        res.success = false;
                        res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                        return res;
                    }
                }

                string[] finalUploadPaths = allUploadPath.Split(',');
                foreach (var singlePath in finalUploadPaths)
                {
                    string finalPath;
                    if (!singlePath.StartsWith("\\\\"))
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                    else
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                    var result = await _fileService.UploadFile(vm.postedFile, finalPath, targetSlug);
                    if (result.Success)
                    {
                        returnUrl = result.Data;
                    }
                }

                if (!string.IsNullOrEmpty(returnUrl))
                {
                    var fileDb = new File
                    {
                        FL_Date = DateTime.Now,
                        FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                        FL_Name = targetSlug,
                        FL_Slug = returnUrl,
                        FL_Status = 1,
                        FL_TypeID = pagefolder.Data.FLT_ID
                    };
                    if (_fileService.Add(fileDb).Success)
                    {
                        res.success = true;
                        res.data = fileDb.FL_Link;
                        return res;
                    }
                }
                else
                {
                    res.success = false;
                    res.message = "Dosya yüklenemedi";
                    return res;
                }
            }
            else if (vm.dataType == "component" && vm.postedFile != null)
            {
                string returnUrl = "";
                string allUploadPath = _configuration["BaseConfig:UploadPath"];
                // The component branch mirrors the page branch with root id 3, folder titles from
                // the component name, and no cache clearing.
                var mainfolder = _fileTypeService.GetById(3);
                if (mainfolder == null || mainfolder.Data == null)
                {
                    FileType folder = new FileType()
                    {
                        FLT_ID = 3,
                        FLT_Name = "Bileşen Dosyaları",
                    };
                    _fileTypeService.Add(folder);
                    mainfolder = _fileTypeService.GetById(3);
                }
                var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                if (pagefolder == null || pagefolder.Data == null)
                {
                    var component = _componentService.GetById(vm.dataID!.Value);
                    if (component?.Data != null)
                    {
                        FileType folder = new FileType()
                        {
                            FLT_Name = component.Data.COM_Name,
                            FLT_DataID = vm.dataID!.Value,
                            FLT_ParentID = mainfolder.Data.FLT_ID
                        };
                        _fileTypeService.Add(folder);
                        pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID!.Value);
                    }
                    else
                    {
                        res.success = false;
                        res.message = "Bileşen bulunamadı";
                        return res;
                    }
                }

                string targetSlug = ResolveUploadFileName(vm);
                if (vm.saveName)
                {
                    var existingFiles = _fileService.GetListByTypeId(pagefolder.Data.FLT_ID).Data;
                    if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                    {
                        res.success = false;
                        res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                        return res;
                    }
                }

                string[] finalUploadPaths = allUploadPath.Split(',');
                foreach (var singlePath in finalUploadPaths)
                {
                    string finalPath;
                    if (!singlePath.StartsWith("\\\\"))
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                    else
                        finalPath = Path.Combine(singlePath, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                    var result = await _fileService.UploadFile(vm.postedFile, finalPath, targetSlug);
                    if (result.Success)
                    {
                        returnUrl = result.Data;
                    }
                }

                if (!string.IsNullOrEmpty(returnUrl))
                {
                    var fileDb = new File
                    {
                        FL_Date = DateTime.Now,
                        FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                        FL_Name = targetSlug,
                        FL_Slug = returnUrl,
                        FL_Status = 1,
                        FL_TypeID = pagefolder.Data.FLT_ID
                    };
                    if (_fileService.Add(fileDb).Success)
                    {
                        res.success = true;
                        res.data = fileDb.FL_Link;
                        return res;
                    }
                }
                else
                {
                    res.success = false;
                    res.message = "Dosya yüklenemedi";
                    return res;
                }
            }
            // Also reached when a branch's upload succeeded but adding the database row failed,
            // because those branches have no return for that case.
            res.success = false;
            res.message = "Dosya seçilmedi";
            return res;
        }

        /// <summary>
        /// Chooses the stored file name. With saveName it uses the requested name or the original
        /// name. With numberName it uses a number reserved by the file service plus the original
        /// extension. Otherwise it uses a new GUID in "N" format (32 hex digits, no dashes) plus
        /// the extension.
        /// </summary>
        private string ResolveUploadFileName(FileViewModel vm)
        {
            // Extension keeps its case and dot, for example ".JPG" from "photo.JPG". It is empty
            // when the upload has no extension.
            string extension = Path.GetExtension(vm.postedFile?.FileName) ?? string.Empty;
            if (vm.saveName)
            {
                // Path.GetFileName drops any directory part, so a requested "a/b/c.png" is stored
                // as "c.png". No extension is appended, so the requested name must carry its own.
                return Path.GetFileName(vm.name ?? vm.postedFile!.FileName);
            }
            if (vm.numberName)
            {
                // A number is reserved on every call in this mode, before the upload itself is
                // attempted.
                return _fileService.ReserveNextNumberName() + extension;
            }
            return $"{Guid.NewGuid():N}{extension}";
        }

        /// <summary>
        /// Uploads into any existing folder chosen by folderID, deriving the disk subpath from the
        /// folder hierarchy instead of the fixed root/child layout used by SoftUpload. Unlike
        /// SoftUpload, a failed row insert gets its own message. Any exception is logged and
        /// returns the response built so far.
        /// </summary>
        public async Task<GenericResponse<object>> UploadFile(int userid, FileViewModel vm, HttpRequest httpRequest)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {


                if (vm.postedFile != null)
                {
                    // Only the service's success flag is checked. The folder row it returns is
                    // used below to resolve the relative path.
                    var folderResult = _fileTypeService.GetById(vm.folderID);
                    if (!folderResult.Success)
                    {
                        res.message = "Yüklemek istenen klasör bulunamadı";
                        return res;
                    }
                    string returnUrl = "";
                    string allUploadPath = _configuration["BaseConfig:UploadPath"];
                    string targetSlug = ResolveUploadFileName(vm);
                    if (vm.saveName)
                    {
                        var existingFiles = _fileService.GetListByTypeId(vm.folderID).Data;
                        if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                        {
                            res.success = false;
                            res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                            return res;
                        }
                    }
                    // The relative path is resolved once and reused for every root and for
                    // FL_Link, so the stored link matches where the file was written.
                    string relativePath = FolderPathHelper.ResolveRelativePath(_fileTypeService, folderResult.Data);
                    string[] finalUploadPaths = allUploadPath.Split(',');

                    foreach (var singlePath in finalUploadPaths)
                    {
                        // Each root is combined with the relative path through
                        // SafePathHelper.Combine. Any exception it throws is handled by the catch
                        // below.
                        string finalDir = SafePathHelper.Combine(singlePath, relativePath);

                        // Target directories are created on demand for each root, so a newly
                        // created folder needs no setup on disk before the first upload.
                        if (!Directory.Exists(finalDir))
                        {
                            Directory.CreateDirectory(finalDir);
                        }

                        // As in SoftUpload, the row is created if any root accepted the file.
                        // returnUrl holds the stored name reported by the last success.
                        var result = await _fileService.UploadFile(vm.postedFile, finalDir, targetSlug);
                        if (result.Success)
                        {
                            returnUrl = result.Data;
                        }
                    }

                    if (!string.IsNullOrEmpty(returnUrl))
                    {
                        var fileDb = new File
                        {
                            FL_Date = DateTime.Now,
                            FL_Link = "uploads/" + relativePath + "/" + returnUrl,
                            FL_Name = targetSlug,
                            FL_Slug = returnUrl,
                            FL_Status = 1,
                            FL_TypeID = vm.folderID
                        };
                        if (_fileService.Add(fileDb).Success)
                        {
                            res.success = true;
                            res.data = fileDb.FL_Link;
                            return res;
                        }
                        else
                        {
                            res.success = false;
                            res.message = "Dosya veritabanına eklenemedi";
                            return res;
                        }
                    }
                    else
                    {
                        res.success = false;
                        res.message = "Dosya yüklenemedi";
                        return res;
                    }
                }
                res.success = false;
                res.message = "Dosya seçilmedi";
                return res;
            }
            catch (Exception ex)
            {
                // The exception object is logged as the "after" value with a failure flag and no
                // record id, because no row exists yet at this point.
                _logService.AddLog(userid.ToString(), "FL_FILE", "UPLOAD", null, false, Enums.LogType.File, GenericHelper.GetIPAddress(httpRequest), null, ex);
                return res;
            }




        }
    }

}
