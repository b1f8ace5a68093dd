using System.Linq.Expressions;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;
using Dashboard.Backend.BLL.DTO.Request.File;
using Dashboard.Backend.BLL;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;
using Microsoft.AspNetCore.Http;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using SixLabors.ImageSharp;
using Newtonsoft.Json;

namespace Dashboard.Backend.BLL.Managers;

public class FileManager : IFileManager
{
    /// <summary>
    /// Supplies BaseConfig:UploadPath (one or more comma-separated disk roots) and
    /// BaseConfig:AllowedImageExtensions.
    /// </summary>
    private readonly IConfiguration _configuration;
    private readonly IFileTypeService _fileTypeService;
    private readonly IMenuService _menuService;
    private readonly IComponentService _componentService;
    private readonly ILogService _logService;
    private readonly IFileService _fileService;
    private readonly IPageService _pageService;

    /// <summary>
    /// Used only by page uploads, to drop the cached container list of the page that received a
    /// file.
    /// </summary>
    private readonly IMyMemoryCache _memoryCache;

    public FileManager(
        IConfiguration configuration,
        IPageService pageService, IFileService fileService,
        IMyMemoryCache memoryCache,
        IMenuService menuService,
        IComponentService componentService,
        ILogService logService,
        IFileTypeService fileTypeService
    )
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
    /// Removes the database record first and only touches disk when that succeeds, so a failed
    /// delete leaves both the record and the files in place.
    /// </summary>
    public GenericResponse<object> Delete(int userid, FileDeleteInput input, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();
        var file = _fileService.GetById(input.id);

        // A missing response and a response without data are both reported as not found.
        if (file == null || file.Data == null)
        {
            res.message = "Dosya bulunamadı";
            res.success = false;

            return res;
        }

        var data = _fileService.Delete(file.Data);
        if (data.Success)
        {
            var basePaths = _configuration["BaseConfig:UploadPath"];

            foreach (var basePath in basePaths.Split(','))
            {
                var localPath = Path.Combine(basePath.Replace("\\uploads", ""), file.Data.FL_Link);

                // A root that lacks the file is skipped silently, so partial copies do not make
                // the delete fail.
                if (System.IO.File.Exists(localPath))
                {
                    System.IO.File.Delete(localPath);
                }
            }

            // The removed entity is logged as the before-state with no after-state.
            _logService.AddLog(userid.ToString(), "FL_FILE", "DELETE", file.Data.FL_ID, true, LogType.File,
                GenericHelper.GetIPAddress(httpRequest),
                file.Data,
                null
            );

            res.success = true;
            res.message = "Dosya silindi";
        }
        else
        {
            res.success = false;
            res.message = "Dosya silinemedi";
        }

        return res;
    }

    /// <summary>
    /// Returns the subfolders and files of folder id, adding size and image dimensions to files
    /// found on disk. The userid argument is not read.
    /// </summary>
    public GenericResponse<object> List(int userid, int id)
    {
        var res = new GenericResponse<object>();

        // Entries are trimmed and lowercased. They must include the leading dot (".png") because
        // Path.GetExtension returns the extension with its dot. A missing setting yields an empty
        // list, so no file is treated as an image.
        var allowedExtensions =
            _configuration["BaseConfig:AllowedImageExtensions"]?.Split(",", StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim().ToLower())
                .ToList() ?? [];

        var typeList = _fileTypeService.GetSubFolderList(id);
        var list = _fileService.GetListByTypeId(id);

        // Only when both lookups fail is an empty result returned; it still counts as success so
        // the UI shows an empty folder rather than an error.
        if (!typeList.Success && !list.Success)
        {
            res.data = new
            {
                folders = new List<FileType>(),
                files = new List<File>()
            };
            res.success = true;
            res.message = "Klasör veya dosya bulunamadı";
            return res;
        }

        // A single failed lookup is replaced by an empty list, so the other half is still
        // returned.
        var folders = typeList.Success ? typeList.Data : new List<FileType>();
        var files = list.Success ? list.Data : new List<File>();

        if (list.Success && list.Data != null)
        {
            foreach (var item in list.Data)
            {
                var localPath =
                    Path.Combine(_configuration["BaseConfig:UploadPath"].Replace("\\uploads", ""), item.FL_Link);

                // Files missing from disk are still returned, but FileSize and the image fields
                // are left as they were.
                if (System.IO.File.Exists(localPath))
                {
                    var fileInfo = new FileInfo(localPath);
                    item.FileSize = fileInfo.Length;

                    var ext = Path.GetExtension(localPath)?.ToLower();

                    if (!string.IsNullOrEmpty(ext) && allowedExtensions.Contains(ext))
                    {
                        try
                        {
                            // Image.Identify reads only the image header to get width and height,
                            // without decoding pixels.
                            var info = Image.Identify(localPath);

                            if (info != null)
                            {
                                item.height = info.Height;
                                item.width = info.Width;
                                item.isImage = true;
                            }
                        }
                        catch
                        {
                            // Unreadable or unsupported content marks the entry as a non-image
                            // instead of failing the whole listing.
                            item.isImage = false;
                        }
                    }
                }
            }
        }

        res.success = true;
        res.data = new
        {
            folders = folders,
            files = files
        };

        return res;
    }

    /// <summary>
    /// Lists the folder that belongs to page id. Page folders hang under root folder 1, which
    /// SoftUpload creates for page files.
    /// </summary>
    public GenericResponse<object> ListForPage(int userid, int id)
    {
        var res = new GenericResponse<object>();

        var page = _fileTypeService.GetByDataId(1, id);

        if (page.Success && page.Data != null)
        {
            var folderlist = _fileTypeService.GetSubFolderList(page.Data.FLT_ID);
            var filelist = _fileService.GetListByTypeId(page.Data.FLT_ID);

            // This returns without setting success, and folderlist is not checked before use.
            if (!filelist.Success)
            {
                res.message = "Dosya bulunamadı";

                return res;
            }


            foreach (var item in filelist.Data)
            {
                var localPath = _configuration["BaseConfig:UploadPath"];

                localPath = Path.Combine(localPath.Split(",")[0].Replace("\\uploads", ""), item.FL_Link);

                if (System.IO.File.Exists(localPath))
                {
                    var fileInfo = new FileInfo(localPath);
                    item.FileSize = fileInfo.Length;
                }
            }

            res.data = new
            {
                folders = folderlist.Data,
                files = filelist.Data
            };

            res.success = true;

            return res;
        }

        // Reached when no folder is registered under root 1 for this page id.
        res.success = false;
        res.message = "Klasör bulunamadı";

        return res;
    }

    /// <summary>
    /// Sıralanabilir (status=1) kardeşleri, sırasıyla (null'lar sona, sonra id) döner.
    /// </summary>
    private List<File> GetOrderedSiblings(int folderId)
    {
        // A null response or null data gives an empty list. Files whose status is not 1 are
        // dropped, so they can neither be moved nor shift the numbering.
        var list = _fileService.GetListByTypeId(folderId)?.Data ?? new List<File>();

        // Null orders sort as int.MaxValue, so unnumbered files go last; ties, including several
        // nulls, are broken by id. Example: (id 4, order 2), (id 9, null), (id 5, 1) sorts to 5,
        // 4, 9.
        return list
            .Where(x => x.FL_Status == 1)
            .OrderBy(x => x.FL_Order ?? int.MaxValue)
            .ThenBy(x => x.FL_ID)
            .ToList();
    }

    /// <summary>
    /// Listeyi yeni sırayla (1..n) kalıcılaştırır; değişen kayıtları günceller.
    /// </summary>
    private void PersistOrder(List<File> ordered)
    {
        // Position in the list becomes the order, starting at 1, and only rows whose stored value
        // differs are written. Example: [B(2), A(1), C(3)] writes B=1 and A=2 and leaves C alone.
        for (var i = 0; i < ordered.Count; i++)
        {
            var newOrder = i + 1;
            if (ordered[i].FL_Order != newOrder)
            {
                ordered[i].FL_Order = newOrder;
                _fileService.Update(ordered[i]);
            }
        }
    }

    /// <summary>
    /// Sıra değişikliğini log'lar. Hata yutturulur; log kaydındaki bir sorun kullanıcı
    /// arayüzüne hata olarak yansımasın, sıra güncellemesi zaten yapılmıştır.
    /// </summary>
    private void LogReorder(int userid, int fileId, File file, HttpRequest httpRequest)
    {
        try
        {
            // The entity goes in the after-state slot. It is the copy read before the move, so its
            // FL_Order may not be the new value.
            _logService.AddLog(userid.ToString(), "FL_FILE", "REORDER", fileId, true, LogType.File,
                GenericHelper.GetIPAddress(httpRequest), null, file);
        }
        catch
        {
            // log başarısız olsa da sıra değişikliği uygulanmış sayılır
        }
    }

    /// <summary>
    /// Swaps a file with its neighbour among active siblings, then renumbers the whole folder 1..n.
    /// </summary>
    public GenericResponse<object> Reorder(int userid, int fileId, string direction, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        // Only the exact lowercase strings "up" and "down" are accepted.
        if (direction != "up" && direction != "down")
        {
            res.message = "Geçersiz yön";
            return res;
        }

        var file = _fileService.GetById(fileId)?.Data;

        if (file == null)
        {
            res.message = "Dosya bulunamadı";
            return res;
        }

        // Siblings are files sharing the same FL_TypeID folder.
        var ordered = GetOrderedSiblings(file.FL_TypeID);
        var index = ordered.FindIndex(x => x.FL_ID == fileId);

        // An inactive file is absent from the ordered list and is reported as not found.
        if (index < 0)
        {
            res.message = "Dosya bulunamadı";
            return res;
        }

        // Example: siblings [A, B, C] with B "up" gives index 1 and target 0; after the swap the
        // order is [B, A, C], so B=1 and A=2.
        var targetIndex = direction == "up" ? index - 1 : index + 1;

        if (targetIndex < 0 || targetIndex >= ordered.Count)
        {
            // zaten en üst/alt — sıra değişmedi, işlemi başarı sayıp erken dön
            res.success = true;
            res.message = "Sıra değişmedi";
            return res;
        }

        (ordered[index], ordered[targetIndex]) = (ordered[targetIndex], ordered[index]);
        // Renumbering the whole list also turns null or gapped orders into 1..n, even for files
        // that did not move.
        PersistOrder(ordered);
        LogReorder(userid, fileId, file, httpRequest);

        res.success = true;
        res.message = "Sıra güncellendi";

        return res;
    }

    /// <summary>
    /// Moves a file to a 1-based position among active siblings, shifting the files in between,
    /// then renumbers 1..n.
    /// </summary>
    public GenericResponse<object> SetOrder(int userid, int fileId, int order, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();
        var file = _fileService.GetById(fileId)?.Data;

        if (file == null)
        {
            res.message = "Dosya bulunamadı";
            return res;
        }

        var ordered = GetOrderedSiblings(file.FL_TypeID);
        var index = ordered.FindIndex(x => x.FL_ID == fileId);

        if (index < 0)
        {
            res.message = "Dosya bulunamadı";
            return res;
        }

        // Positions out of range are pulled to the nearest end. Example: order 10 with 3 siblings
        // gives index 2, and order 0 or a negative value gives index 0.
        var targetIndex = Math.Clamp(order - 1, 0, ordered.Count - 1);

        if (targetIndex == index)
        {
            res.success = true;
            res.message = "Sıra değişmedi";
            return res;
        }

        // Remove-then-insert shifts neighbours instead of swapping. Example: [A, B, C, D] moving D
        // to order 2 gives [A, D, B, C].
        var moved = ordered[index];
        ordered.RemoveAt(index);
        ordered.Insert(targetIndex, moved);
        PersistOrder(ordered);
        LogReorder(userid, fileId, file, httpRequest);

        res.success = true;
        res.message = "Sıra güncellendi";

        return res;
    }

    /// <summary>
    /// Changes only the display name FL_Name; the slug, the link and the file on disk stay as they
    /// are.
    /// </summary>
    public GenericResponse<object> Rename(int userid, FileRenameInput input, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();
        var file = _fileService.GetById(input.id);

        if (file != null && file.Data != null)
        {
            // A JSON round trip makes a separate snapshot before FL_Name is overwritten, so the
            // log can record the old name alongside the updated entity.
            var oldFile = JsonConvert.DeserializeObject<File>(JsonConvert.SerializeObject(file.Data));
            file.Data.FL_Name = input.name;

            var update = _fileService.Update(file.Data);

            if (update.Success)
            {
                _logService.AddLog(userid.ToString(), "FL_FILE", "RENAME", file.Data.FL_ID, true, LogType.File,
                    GenericHelper.GetIPAddress(httpRequest), oldFile, update.Data
                );

                res.success = true;
                res.message = "Dosya ismi güncellendi";
            }
            else
            {
                res.message = "Dosya ismi güncellenemedi";
            }
        }
        else
        {
            res.message = "Dosya bulunamadı";
        }

        return res;
    }

    /// <summary>
    /// Both lookups run unconditionally, and their data, possibly null, is returned with success
    /// set whatever the service results say. The userid argument is not read.
    /// </summary>
    public GenericResponse<object> Search(int userid, string key)
    {
        var res = new GenericResponse<object>();

        var typeList = _fileTypeService.Search(key);
        var fileList = _fileService.Search(key);

        res.data = new
        {
            folders = typeList.Data,
            files = fileList.Data
        };
        res.success = true;

        return res;
    }

    /// <summary>
    /// Uploads a file owned by a page, menu or component. Each branch runs the same steps with a
    /// different fixed root id (1, 2, 3) and a different source for the subfolder name.
    /// </summary>
    public async Task<GenericResponse<object>> SoftUpload(int userid, FileViewModel vm, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        // A request without a posted file, or with any other dataType, skips every branch and ends
        // with the "no file selected" response.
        if (vm.dataType == "page" && vm.postedFile != null)
        {
            var returnUrl = "";
            var basePaths = _configuration["BaseConfig:UploadPath"];
            // Root id 1 is reserved for page files. If it is absent it is created with that
            // explicit id and then re-read, so later steps can rely on mainfolder.Data.
            var mainfolder = _fileTypeService.GetById(1);

            if (mainfolder == null || mainfolder.Data == null)
            {
                var newfolder = new FileType()
                {
                    FLT_ID = 1,
                    FLT_Name = "Sayfa Dosyaları"
                };

                _fileTypeService.Add(newfolder);

                mainfolder = _fileTypeService.GetById(1);
            }

            // The per-page subfolder is identified by its parent root plus the page id stored in
            // FLT_DataID.
            var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);

            if (pagefolder == null || pagefolder.Data == null)
            {
                // The subfolder is named after the page title and created only when the page
                // exists; otherwise the upload stops before any file is written.
                var page = _pageService.GetPageById(vm.dataID.Value);

                if (page != null)
                {
                    var fileType = new FileType()
                    {
                        FLT_Name = page.PAG_Title,
                        FLT_DataID = vm.dataID.Value,
                        FLT_ParentID = mainfolder.Data.FLT_ID
                    };

                    _fileTypeService.Add(fileType);

                    pagefolder =
                        _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);
                }
                else
                {
                    res.success = false;
                    res.message = "Sayfa Bulunamadı";

                    return res;
                }
            }

            // The name is fixed once, so every root receives the same file name.
            var targetSlug = ResolveUploadFileName(vm);

            // The duplicate check runs only for user-chosen names; numbered and guid names are not
            // checked.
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

            var localPaths = basePaths.Split(",");

            foreach (var path in localPaths)
            {
                string localpath;
                if (!path.StartsWith("\\\\"))
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                else
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                // returnUrl keeps the value from the last root whose upload succeeded, so a single
                // successful root is enough to create the record.
                var uploadResult = await _fileService.UploadFile(vm.postedFile, localpath, targetSlug);

                if (uploadResult.Success)
                {
                    returnUrl = uploadResult.Data;
                }
            }

            if (!string.IsNullOrEmpty(returnUrl))
            {
                // The link mirrors the folder layout, for example "uploads/1/7/name.png", and it
                // is what other methods join to a root to find the file on disk.
                var entity = new File
                {
                    FL_Date = DateTime.Now,
                    FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                    FL_Name = targetSlug,
                    FL_Slug = returnUrl,
                    FL_Status = 1,
                    FL_TypeID = pagefolder.Data.FLT_ID
                };

                var add = _fileService.Add(entity);

                if (add.Success)
                {
                    res.success = true;
                    res.data = entity.FL_Link;

                    // Only the page branch evicts this cache key, built from the page id, so the
                    // page's container list is rebuilt with the new file.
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
            var returnUrl = "";
            var basePaths = _configuration["BaseConfig:UploadPath"];
            // Root id 2 is reserved for menu files, created on demand in the same way as the page
            // root.
            var mainfolder = _fileTypeService.GetById(2);

            if (mainfolder == null || mainfolder.Data == null)
            {
                var newfolder = new FileType()
                {
                    FLT_ID = 2,
                    FLT_Name = "Menu Dosyaları"
                };

                _fileTypeService.Add(newfolder);

                mainfolder = _fileTypeService.GetById(2);
            }

            var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);

            if (pagefolder == null || pagefolder.Data == null)
            {
                // A menu subfolder is named after MNU_Title, and a missing menu stops the upload
                // before anything is written.
                var menu = _menuService.GetById(vm.dataID.Value);

                if (menu?.Data != null)
                {
                    var fileType = new FileType()
                    {
                        FLT_Name = menu.Data.MNU_Title,
                        FLT_DataID = vm.dataID.Value,
                        FLT_ParentID = mainfolder.Data.FLT_ID
                    };

                    _fileTypeService.Add(fileType);

                    pagefolder =
                        _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);
                }
                else
                {
                    res.success = false;
                    res.message = "Menu bulunmadı";

                    return res;
                }
            }

            var targetSlug = ResolveUploadFileName(vm);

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

            var localPaths = basePaths.Split(",");

            foreach (var path in localPaths)
            {
                string localpath;
                if (!path.StartsWith("\\\\"))
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                else
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                // Same multi-root upload as the page branch; returnUrl ends up holding the last
                // successful result.
                var uploadResult = await _fileService.UploadFile(vm.postedFile, localpath, targetSlug);

                if (uploadResult.Success)
                {
                    returnUrl = uploadResult.Data;
                }
            }

            if (!string.IsNullOrEmpty(returnUrl))
            {
                var entity = new File
                {
                    FL_Date = DateTime.Now,
                    FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                    FL_Name = targetSlug,
                    FL_Slug = returnUrl,
                    FL_Status = 1,
                    FL_TypeID = pagefolder.Data.FLT_ID
                };

                var add = _fileService.Add(entity);

                if (add.Success)
                {
                    res.success = true;
                    res.data = entity.FL_Link;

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
            var returnUrl = "";
            var basePaths = _configuration["BaseConfig:UploadPath"];
            // Root id 3 is reserved for component files, created on demand in the same way as the
            // other roots.
            var mainfolder = _fileTypeService.GetById(3);

            if (mainfolder == null || mainfolder.Data == null)
            {
                var newfolder = new FileType()
                {
                    FLT_ID = 3,
                    FLT_Name = "Bileşen Dosyaları"
                };

                _fileTypeService.Add(newfolder);

                mainfolder = _fileTypeService.GetById(3);
            }

            var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);

            if (pagefolder == null || pagefolder.Data == null)
            {
                // A component subfolder is named after COM_Name, and a missing component stops the
                // upload before anything is written.
                var com = _componentService.GetById(vm.dataID.Value);

                if (com?.Data != null)
                {
                    var fileType = new FileType()
                    {
                        FLT_Name = com.Data.COM_Name,
                        FLT_DataID = vm.dataID.Value,
                        FLT_ParentID = mainfolder.Data.FLT_ID
                    };

                    _fileTypeService.Add(fileType);

                    pagefolder =
                        _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, vm.dataID.Value);
                }
                else
                {
                    res.success = false;
                    res.message = "Bileşen bulunamadı";

                    return res;
                }
            }

            // Name selection and the duplicate check match the page and menu branches.
            var targetSlug = ResolveUploadFileName(vm);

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

            var localPaths = basePaths.Split(",");

            foreach (var path in localPaths)
            {
                string localpath;
                if (!path.StartsWith("\\\\"))
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/");
                else
                    localpath = Path.Combine(path, mainfolder.Data.FLT_ID + "\\" + pagefolder.Data.FLT_ID + "\\");

                var uploadResult = await _fileService.UploadFile(vm.postedFile, localpath, targetSlug);

                if (uploadResult.Success)
                {
                    returnUrl = uploadResult.Data;
                }
            }

            if (!string.IsNullOrEmpty(returnUrl))
            {
                var entity = new File
                {
                    FL_Date = DateTime.Now,
                    FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                    FL_Name = targetSlug,
                    FL_Slug = returnUrl,
                    FL_Status = 1,
                    FL_TypeID = pagefolder.Data.FLT_ID
                };

                var add = _fileService.Add(entity);

                if (add.Success)
                {
                    res.success = true;
                    res.data = entity.FL_Link;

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

    /// <summary>
    /// Yüklenecek dosyanın adını belirler: saveName ise verilen ya da orijinal ad, numberName ise
    /// sıradaki numara, aksi halde guid; numara ve guid adlarında uzantı korunur.
    /// </summary>
    private string ResolveUploadFileName(FileViewModel vm)
    {
        // The extension keeps its leading dot and becomes an empty string when there is no posted
        // file or no extension.
        var ext = Path.GetExtension(vm.postedFile?.FileName) ?? string.Empty;

        if (vm.saveName)
        {
            // Path.GetFileName keeps only the last path segment, so "a/b/photo.png" becomes
            // "photo.png". The chosen name is used as given, with no extension added.
            return Path.GetFileName(vm.name ?? vm.postedFile!.FileName);
        }

        if (vm.numberName)
        {
            // The file service supplies the next number, and the original extension is appended,
            // for example ".jpg".
            return _fileService.ReserveNextNumberName() + ext;
        }

        // Format "N" gives 32 hex digits without hyphens, followed by the original extension.
        return $"{Guid.NewGuid():N}{ext}";
    }

    /// <summary>
    /// Uploads into an arbitrary existing folder, whose path is built from the folder's parent
    /// chain instead of the fixed root/subfolder layout.
    /// </summary>
    public async Task<GenericResponse<object>> UploadFile(int userid, FileViewModel vm, HttpRequest httpRequest)
    {
        var res = new GenericResponse<object>();

        try
        {
            if (vm.postedFile != null)
            {
                var folder = _fileTypeService.GetById(vm.folderID);

                // An unknown folder id stops before any name is reserved or any file is written.
                if (!folder.Success)
                {
                    res.message = "Yüklemek istenen klasör bulunamadı";

                    return res;
                }

                var returnUrl = "";
                var basePaths = _configuration["BaseConfig:UploadPath"];
                var targetSlug = ResolveUploadFileName(vm);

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

                // Klasörün üst klasör zinciriyle göreli yolu; her kök için fiziksel yola çevrilir.
                var relativePath = Dashboard.Backend.BLL.Helpers.FolderPathHelper.ResolveRelativePath(_fileTypeService, folder.Data);
                // The null-forgiving operator assumes the setting is present; a missing value
                // throws and is handled by the catch below.
                var localPaths = basePaths!.Split(",");
                string localPath = "";

                foreach (var path in localPaths)
                {
                    // The shared relative path is converted to the separator style of each root,
                    // using the same UNC test as SoftUpload.
                    var pathToFile = Path.Combine(path, Dashboard.Backend.BLL.Helpers.FolderPathHelper.ToPhysical(relativePath, path.StartsWith("\\\\")));

                    if (string.IsNullOrEmpty(localPath))
                    {
                        localPath = pathToFile;
                    }

                    // Folder directories may not exist yet on a given root, so they are created
                    // before writing.
                    if (!Directory.Exists(pathToFile))
                    {
                        Directory.CreateDirectory(pathToFile);
                    }

                    var uploadResult =
                        await _fileService.UploadFile(vm.postedFile, pathToFile, targetSlug);

                    if (uploadResult.Success)
                    {
                        returnUrl = uploadResult.Data;
                    }
                }

                // At least one root must have accepted the file before a database record is made.
                if (!string.IsNullOrEmpty(returnUrl))
                {
                    // The link reuses the relative folder path, so Delete and List can rebuild the
                    // disk path from any root.
                    var entity = new File
                    {
                        FL_Date = DateTime.Now,
                        FL_Link = "uploads/" + relativePath + "/" + returnUrl,
                        FL_Name = targetSlug,
                        FL_Slug = returnUrl,
                        FL_Status = 1,
                        FL_TypeID = vm.folderID
                    };

                    var add = _fileService.Add(entity);

                    if (add.Success)
                    {
                        res.success = true;
                        res.data = entity.FL_Link;

                        return res;
                    }

                    res.success = false;
                    res.message = "Dosya veritabanına eklenemedi";

                    return res;
                }

                res.success = false;
                res.message = "Dosya yüklenemedi";

                return res;
            }

            res.success = false;
            res.message = "Dosya seçilmedi";

            return res;
        }
        catch (Exception ex)
        {
            // Any exception, including one from the upload itself, is logged as a failed UPLOAD
            // with the exception as the after-state, and the response is returned as it stood.
            _logService.AddLog(userid.ToString(), "FL_FILE", "UPLOAD", null, false, LogType.File,
                GenericHelper.GetIPAddress(httpRequest), null, ex
            );

            return res;
        }
    }
}
