/*
 * Exposes publishing data by forwarding each call unchanged to IPublishRepository: packages and
 * their status, menus, pages, page types, components, containers, files, file types and settings.
 * No method adds validation, logging or exception handling, so whatever the repository returns or
 * throws reaches the caller as is. Most reads are async. A few (menu list, page, page type,
 * container, command) also have a synchronous twin that calls a separate repository method.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishService : IPublishService
    {
        private readonly IPublishRepository _publishRepository;

        public PublishService(IPublishRepository publishRepository)
        {
            _publishRepository = publishRepository;
        }

        /// <summary>
        /// Hands the request DTO and the acting user's id to AddPackageWithInputAsync; the dynamic
        /// payload in the result is whatever that repository method builds.
        /// </summary>
        public async Task<ServiceResult<dynamic>> AddPackageAsync(DTO.Request.Publish.AddInput input, int userId)
        {
            return await _publishRepository.AddPackageWithInputAsync(input, userId);
        }

        /// <summary>
        /// Despite its name, this is the path for an already built Package entity: it goes to the
        /// repository's AddPackageAsync, not to the input-based method above.
        /// </summary>
        public async Task<ServiceResult<Package>> AddPackageObjAsync(Package package)
        {
            return await _publishRepository.AddPackageAsync(package);
        }

        public async Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status)
        {
            return await _publishRepository.GetPackageListByStatusAsync(status);
        }

        /// <summary>
        /// Both filters are forwarded together; the repository decides how an empty or null pageIds
        /// sequence is treated.
        /// </summary>
        public async Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds)
        {
            return await _publishRepository.GetPackageListByStatusAndPageIdsAsync(status, pageIds);
        }

        /// <summary>
        /// Plural counterpart of GetLastApprovedPackageByPageIdAsync: it looks up a whole set of
        /// page ids in one call instead of one call per page.
        /// </summary>
        public async Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds)
        {
            return await _publishRepository.GetLastApprovedPackagesByPageIdsAsync(pageIds);
        }

        /// <summary>
        /// Returns no ServiceResult, so an exception from the repository is the only failure
        /// signal.
        /// </summary>
        public async Task UpdatePackagesRangeAsync(IEnumerable<Package> packages)
        {
            await _publishRepository.UpdatePackagesRangeAsync(packages);
        }

        /// <summary>
        /// Runs the given SqlScript through the repository; success or failure comes back in the
        /// ServiceResult&lt;bool&gt; exactly as the repository sets it.
        /// </summary>
        public async Task<ServiceResult<bool>> CommandAsync(SqlScript script)
        {
            return await _publishRepository.CommandAsync(script);
        }

        public async Task<ServiceResult<List<Menu>>> GetMenuListAsync()
        {
            return await _publishRepository.GetMenuListAsync();
        }

        public async Task<ServiceResult<Page>> GetPageByIdAsync(int id)
        {
            return await _publishRepository.GetPageByIdAsync(id);
        }

        public async Task<ServiceResult<List<Page>>> GetPageListAsync()
        {
            return await _publishRepository.GetPageListAsync();
        }

        public async Task<ServiceResult<PageType>> GetPageTypeAsync(int id)
        {
            return await _publishRepository.GetPageTypeAsync(id);
        }

        public async Task<ServiceResult<List<Component>>> GetComponentListAsync()
        {
            return await _publishRepository.GetComponentListAsync();
        }

        public async Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync()
        {
            return await _publishRepository.GetPageComponentListAsync();
        }

        public async Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id)
        {
            return await _publishRepository.GetPageComponentByIdAsync(id);
        }

        public async Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id)
        {
            return await _publishRepository.GetPageContainerByIdAsync(id);
        }

        public async Task<ServiceResult<List<File>>> GetFileListAsync()
        {
            return await _publishRepository.GetFileListAsync();
        }

        public async Task<ServiceResult<List<FileType>>> GetFileTypeListAsync()
        {
            return await _publishRepository.GetFileTypeListAsync();
        }

        public async Task<ServiceResult<List<Setting>>> GetSettingListAsync()
        {
            return await _publishRepository.GetSettingListAsync();
        }

        public async Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId)
        {
            return await _publishRepository.GetPackageByIdAsync(packageId);
        }

        public async Task<ServiceResult<Package>> UpdatePackageAsync(Package package)
        {
            return await _publishRepository.UpdatePackageAsync(package);
        }

        /// <summary>
        /// Each GetLastApprovedPackageBy... method keys its lookup on a different kind of id (page,
        /// menu, file, setting or pcom id) and forwards one-to-one to its repository counterpart.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId)
        {
            return await _publishRepository.GetLastApprovedPackageByPageIdAsync(pageId);
        }

        public async Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId)
        {
            return await _publishRepository.GetLastApprovedPackageByMenuIdAsync(menuId);
        }

        public async Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId)
        {
            return await _publishRepository.GetLastApprovedPackageByFileIdAsync(fileId);
        }

        public async Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId)
        {
            return await _publishRepository.GetLastApprovedPackageBySettingIdAsync(settingId);
        }

        public async Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId)
        {
            return await _publishRepository.GetLastApprovedPackageByPcomIdAsync(pcomId);
        }

        /// <summary>
        /// Synchronous, and returns a plain list rather than a ServiceResult. containerParentId may
        /// be null, and showPassives defaults to false here but is forwarded as given.
        /// </summary>
        public List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false)
        {
            return _publishRepository.GetRecursiveContainersAndComponents(pageId, containerParentId, showPassives);
        }

        /// <summary>
        /// The synchronous twins from here on run the repository call on the caller's thread and
        /// return its ServiceResult unchanged.
        /// </summary>
        public ServiceResult<List<Menu>> GetMenuList()
        {
            return _publishRepository.GetMenuList();
        }

        public ServiceResult<Page> GetPageByID(int id)
        {
            return _publishRepository.GetPageByID(id);
        }

        public ServiceResult<PageType> GetPageType(int id)
        {
            return _publishRepository.GetPageType(id);
        }

        /// <summary>
        /// Synchronous counterpart of CommandAsync, backed by a separate repository method.
        /// </summary>
        public ServiceResult<bool> Command(SqlScript script)
        {
            return _publishRepository.Command(script);
        }

        public ServiceResult<Container> GetPageContainerByID(int id)
        {
            return _publishRepository.GetPageContainerByID(id);
        }
    }
}
