/*
 * Gives the data access used for publishing, which includes running SQL scripts, reading menus,
 * pages, components, files and settings, and storing publishing packages. Most reads are
 * asynchronous and return a ServiceResult, and a few keep synchronous twins at the end. Packages
 * can be fetched by status, by a set of page ids, or as the last approved package for one page,
 * menu, file, setting or page component. Container trees for a page are built recursively and
 * leave out passive items unless asked for.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.BLL.Interfaces.Repositories
{
    public interface IPublishRepository
    {
        /// <summary>
        /// Runs a prepared SqlScript and reports only a bool result.
        /// </summary>
        Task<ServiceResult<bool>> CommandAsync(SqlScript script);

        Task<ServiceResult<List<Menu>>> GetMenuListAsync();
        Task<ServiceResult<List<Page>>> GetPageListAsync();
        Task<ServiceResult<Page>> GetPageByIdAsync(int id);
        Task<ServiceResult<PageType>> GetPageTypeAsync(int id);
        Task<ServiceResult<List<Component>>> GetComponentListAsync();
        Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id);
        Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id);
        Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync();
        Task<ServiceResult<List<File>>> GetFileListAsync();
        Task<ServiceResult<List<FileType>>> GetFileTypeListAsync();
        Task<ServiceResult<List<Setting>>> GetSettingListAsync();
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status);
        /// <summary>
        /// Both take a set of page ids, so a single call covers many pages.
        /// </summary>
        Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds);
        Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds);
        /// <summary>
        /// Updates packages in bulk and returns a plain Task instead of a ServiceResult, unlike the
        /// other package calls.
        /// </summary>
        Task UpdatePackagesRangeAsync(IEnumerable<Package> packages);
        Task<ServiceResult<Package>> AddPackageAsync(Package package);
        /// <summary>
        /// Builds and stores a package from an AddInput for the given user and returns an untyped
        /// result.
        /// </summary>
        Task<ServiceResult<object>> AddPackageWithInputAsync(AddInput input, int userId);

        /// <summary>
        /// containerParentId may be null, and showPassives defaults to false, so passive containers
        /// and components are left out unless the caller asks for them.
        /// </summary>
        List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false);
        /// <summary>
        /// Builds the same kind of tree, but rooted at one container id instead of a parent id.
        /// </summary>
        List<ContainerDto> GetRecursiveContainersAndComponentsByContainerId(int pageId, int containerId, bool showPassives = false);

        /// <summary>
        /// The caller supplies the DashboardContext used for the recursive walk, together with the
        /// starting page component.
        /// </summary>
        PageComponent GetRecursivePcom(int id, PageComponent pcom, DashboardContext context);
        Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId);
        Task<ServiceResult<Package>> UpdatePackageAsync(Package package);
        /// <summary>
        /// These five return the latest approved package for a single page, menu, file, setting or
        /// page component.
        /// </summary>
        Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId);
        Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId);
        Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId);


        /// <summary>
        /// These are synchronous versions of the asynchronous menu, page, page type, command and
        /// container calls above.
        /// </summary>
        ServiceResult<List<Menu>> GetMenuList();
        ServiceResult<Page> GetPageByID(int id);
        ServiceResult<PageType> GetPageType(int id);
        ServiceResult<bool> Command(SqlScript script);
        ServiceResult<Container> GetPageContainerByID(int id);
    }
}
