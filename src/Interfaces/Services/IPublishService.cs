/*
 * Declares the publishing workflow: creating content packages, listing and updating them by status
 * and page ids, running SQL scripts, and reading the content they draw on. Reads cover menus,
 * pages, page types, components, page components, containers, files, file types and settings. Most
 * members are asynchronous, and a synchronous group at the end repeats several of them.
 */
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPublishService
    {
        /// <summary>
        /// AddPackageAsync takes an AddInput and a user id and returns ServiceResult&lt;object&gt;,
        /// while AddPackageObjAsync takes a ready Package and returns it typed.
        /// </summary>
        Task<ServiceResult<object>> AddPackageAsync(AddInput input, int userId);
        Task<ServiceResult<Package>> AddPackageObjAsync(Package package);
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status);
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds);
        Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds);
        /// <summary>
        /// Returns a plain Task, so this bulk update yields no ServiceResult.
        /// </summary>
        Task UpdatePackagesRangeAsync(IEnumerable<Package> packages);
        /// <summary>
        /// Takes a SqlScript and reports the outcome as ServiceResult&lt;bool&gt;.
        /// </summary>
        Task<ServiceResult<bool>> CommandAsync(SqlScript script);
        //GET
        Task<ServiceResult<List<Menu>>> GetMenuListAsync();
        Task<ServiceResult<Page>> GetPageByIdAsync(int id);
        Task<ServiceResult<List<Page>>> GetPageListAsync();
        Task<ServiceResult<PageType>> GetPageTypeAsync(int id);
        Task<ServiceResult<List<Component>>> GetComponentListAsync();
        Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync();
        Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id);
        Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id);
        Task<ServiceResult<List<File>>> GetFileListAsync();
        Task<ServiceResult<List<FileType>>> GetFileTypeListAsync();
        Task<ServiceResult<List<Setting>>> GetSettingListAsync();
        Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId);
        Task<ServiceResult<Package>> UpdatePackageAsync(Package package);

        /// <summary>
        /// Each of these lookups takes one page, menu, file, setting or page component id and
        /// returns a single wrapped Package.
        /// </summary>
        Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId);
        Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId);
        /// <summary>
        /// Returns ContainerDto items for one page under a nullable parent container id as a bare
        /// list; showPassives defaults to false.
        /// </summary>
        List<DAL.DTO.Container.ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false);

        /// <summary>
        /// These synchronous members have the same parameters and results as GetMenuListAsync,
        /// GetPageByIdAsync, GetPageTypeAsync, CommandAsync and GetPageContainerByIdAsync, though
        /// their names spell ID in capitals.
        /// </summary>
        ServiceResult<List<Menu>> GetMenuList();
        ServiceResult<Page> GetPageByID(int id);
        ServiceResult<PageType> GetPageType(int id);
        ServiceResult<bool> Command(SqlScript script);
        ServiceResult<Container> GetPageContainerByID(int id);

    }
}
