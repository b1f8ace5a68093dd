/*
 * Declares the data access used by publishing: reading menus, pages, components, containers,
 * files, settings and packages, managing packages, and running script commands. Most members are
 * asynchronous and return a ServiceResult. Synchronous twins for the menu list, page, page type,
 * command and container lookups are declared at the end. The recursive helpers build a page's
 * container tree together with its components, optionally including passive items.
 */
using System.Threading.Tasks;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;
using System.Collections.Generic;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.DTO.Settings;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.DAL.Data.Services;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IPublishRepository
    {
        /// <summary>
        /// Runs a script and reports success as a boolean; Command at the end is its synchronous
        /// counterpart.
        /// </summary>
        Task<ServiceResult<bool>> CommandAsync(string script);
        Task<ServiceResult<List<Menu>>> GetMenuListAsync();
        Task<ServiceResult<List<Page>>> GetPageListAsync();
        Task<ServiceResult<Page>> GetPageByIdAsync(int id);
        Task<ServiceResult<PageType>> GetPageTypeAsync(int id);
        Task<ServiceResult<List<Component>>> GetComponentListAsync();
        Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id);
        Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id);
        Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync();
        Task<ServiceResult<List<Dashboard.Backend.DAL.Entity.File>>> GetFileListAsync();
        Task<ServiceResult<List<FileType>>> GetFileTypeListAsync();
        Task<ServiceResult<List<Setting>>> GetSettingListAsync();
        /// <summary>
        /// Selects packages by an integer status; the pageIds overload narrows that set to the
        /// given pages.
        /// </summary>
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status);
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds);
        Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds);
        /// <summary>
        /// Returns a bare Task, so it carries no ServiceResult that could report failure.
        /// </summary>
        Task UpdatePackagesRangeAsync(IEnumerable<Package> packages);
        public Task<ServiceResult<Package>> AddPackageAsync(Package package);
        Task<ServiceResult<object>> AddPackageWithInputAsync(AddInput input, int userId);
        /// <summary>
        /// Builds a page's container tree starting under containerParentId, which may be null;
        /// showPassives defaults to false.
        /// </summary>
        List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false);
        List<ContainerDto> GetRecursiveContainersAndComponentsByContainerId(int pageId, int containerId, bool showPassives = false);
        /// <summary>
        /// Takes the caller's DashboardContext as a parameter, together with the id and the
        /// starting PageComponent.
        /// </summary>
        PageComponent GetRecursivePcom(int id, PageComponent pcom, DashboardContext context);
        Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId);
        Task<ServiceResult<Package>> UpdatePackageAsync(Package package);
        /// <summary>
        /// The last-approved package lookups each key on a different item: page, menu, file,
        /// setting or page component.
        /// </summary>
        Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId);
        Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId);

        ServiceResult<List<Menu>> GetMenuList();
        ServiceResult<Page> GetPageByID(int id);
        ServiceResult<PageType> GetPageType(int id);
        ServiceResult<bool> Command(string script);
        ServiceResult<Container> GetPageContainerByID(int id);
    }
}
