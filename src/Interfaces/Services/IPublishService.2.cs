/*
 * Contract for publishing built around Package records. Packages are added from an AddInput with a
 * user id or as a ready object, listed by status and page ids, updated singly or in bulk, and the
 * last approved one is looked up per page, menu, file, setting or page component. It also reads
 * the content packages draw on, such as menus, pages, page types, components, containers, files
 * and settings, and runs a script command. A sync region repeats several of these reads and the
 * command without Task.
 */
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IPublishService
{
    /// <summary>
    /// Returns an untyped object payload; the user id travels apart from the input.
    /// </summary>
    Task<ServiceResult<object>> AddPackageAsync(AddInput input, int userId);
    Task<ServiceResult<Package>> AddPackageObjAsync(Package package);


    Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status);
    Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds);
    Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds);
    /// <summary>
    /// Returns a bare Task with no ServiceResult, unlike the other package calls.
    /// </summary>
    Task UpdatePackagesRangeAsync(IEnumerable<Package> packages);


    /// <summary>
    /// Takes the script as a single string and reports a bool result.
    /// </summary>
    Task<ServiceResult<bool>> CommandAsync(string script);
    Task<ServiceResult<List<Menu>>> GetMenuListAsync();

    Task<ServiceResult<Page>> GetPageByIdAsync(int id);
    Task<ServiceResult<List<Page>>> GetPageListAsync();

    Task<ServiceResult<PageType>> GetPageTypeAsync(int id);

    Task<ServiceResult<List<Component>>> GetComponentListAsync();

    Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync();
    Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id);

    Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id);

    Task<ServiceResult<List<DAL.Entity.File>>> GetFileListAsync();
    Task<ServiceResult<List<FileType>>> GetFileTypeListAsync();

    Task<ServiceResult<List<Setting>>> GetSettingListAsync();

    Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId);
    Task<ServiceResult<Package>> UpdatePackageAsync(Package package);

    Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId);
    Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId);
    Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId);

    Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId);
    Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId);


    #region Sync Methods

    /// <summary>
    /// Returns container DTOs for a page below an optional parent container id; showPassives
    /// defaults to false.
    /// </summary>
    List<DAL.DTO.Container.ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false);
    ServiceResult<List<Menu>> GetMenuList();
    ServiceResult<Page> GetPageByID(int id);
    ServiceResult<PageType> GetPageType(int id);
    ServiceResult<bool> Command(string script);
    ServiceResult<Container> GetPageContainerByID(int id);

    #endregion

}
