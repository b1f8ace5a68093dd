/*
 * Passes publish, package and content-lookup calls through to IPublishRepository without adding
 * logic of its own. Every method forwards its arguments unchanged and returns the repository's
 * result as is, so success flags, messages and exceptions all come from the repository. Async
 * methods await the repository call, and a smaller synchronous set mirrors some of them (menus, a
 * page, a page type, a container, a script command). Packages are created either from an AddInput
 * plus user id or from a ready Package object. They are listed by status and page ids, and looked
 * up as the last approved package for a page, menu, file, setting or page component.
 */
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Request.ScriptInput;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Uygulama katmanı — çağrıları IPublishRepository'ye devreder. DAL somut sınıfına bağımlı
    /// değil, IPublishRepository üzerinden.
    /// </summary>
    public class PublishService : IPublishService
    {
        /// <summary>
        /// This is the only dependency and the service holds no other state, so its behaviour is
        /// entirely that of the injected repository.
        /// </summary>
        private readonly IPublishRepository _publishRepository;

        public PublishService(IPublishRepository publishRepository)
        {
            _publishRepository = publishRepository;
        }

        /// <summary>
        /// Maps to the repository's AddPackageWithInputAsync, passing on the caller's user id. The
        /// result is an untyped ServiceResult&lt;object&gt;.
        /// </summary>
        public async Task<ServiceResult<object>> AddPackageAsync(AddInput input, int userId)
        {
            return await _publishRepository.AddPackageWithInputAsync(input, userId);
        }
        /// <summary>
        /// Maps to the repository's AddPackageAsync, for a Package the caller has already built.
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
        /// The service does not enumerate pageIds; the sequence is passed on as given.
        /// </summary>
        public async Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds)
        {
            return await _publishRepository.GetPackageListByStatusAndPageIdsAsync(status, pageIds);
        }

        public async Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds)
        {
            return await _publishRepository.GetLastApprovedPackagesByPageIdsAsync(pageIds);
        }

        /// <summary>
        /// Returns a plain Task with no ServiceResult, so the only failure signal is an exception
        /// from the repository.
        /// </summary>
        public async Task UpdatePackagesRangeAsync(IEnumerable<Package> packages)
        {
            await _publishRepository.UpdatePackagesRangeAsync(packages);
        }


        /// <summary>
        /// The script string is forwarded verbatim, with no checks in this layer.
        /// </summary>
        public async Task<ServiceResult<bool>> CommandAsync(string script)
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

        public async Task<ServiceResult<List<Dashboard.Backend.DAL.Entity.File>>> GetFileListAsync()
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
        /// Each GetLastApproved…Async method in this group takes a single id and forwards it to the
        /// repository method of the same name.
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

        // Sync surface
        public List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false)
        {
            // Returns a raw List<ContainerDto> rather than a ServiceResult. showPassives defaults
            // to false and is passed through unchanged like the other arguments.
            return _publishRepository.GetRecursiveContainersAndComponents(pageId, containerParentId, showPassives);
        }

        public ServiceResult<List<Menu>> GetMenuList()
        {
            return _publishRepository.GetMenuList();
        }

        /// <summary>
        /// Synchronous twin of GetPageByIdAsync. The two reach separate repository methods, so they
        /// behave alike only as far as the repository makes them.
        /// </summary>
        public ServiceResult<Page> GetPageByID(int id)
        {
            return _publishRepository.GetPageByID(id);
        }

        public ServiceResult<PageType> GetPageType(int id)
        {
            return _publishRepository.GetPageType(id);
        }


        /// <summary>
        /// Synchronous counterpart of CommandAsync, forwarding the script string as given.
        /// </summary>
        public ServiceResult<bool> Command(string script)
        {
            return _publishRepository.Command(script);
        }

        public ServiceResult<Container> GetPageContainerByID(int id)
        {
            return _publishRepository.GetPageContainerByID(id);
        }
    }
}
