/*
 * Registers the business-layer services with the dependency injection container through one
 * extension method called at startup. Most services are scoped, so each request gets its own
 * instance. A few are singletons that last for the whole application: the HTTP context accessor,
 * the memory cache, the cache invalidation service and queue, and the authorization policy
 * provider and handler. The cache invalidation queue is registered once as its concrete type and
 * then exposed through both its interface and the hosted-service list by factories, so all three
 * resolve to one object. The method returns the same collection so further registrations can be
 * chained.
 */
using Dashboard.Backend.BLL.Builders;
using Dashboard.Backend.BLL.Caching;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.Handler;
using Dashboard.Backend.BLL.Interfaces.Builders;
using Dashboard.Backend.BLL.Interfaces.Factory;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Interfaces.Services.Utilities;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.BLL.Managers.Utilities;
using Dashboard.Backend.BLL.Providers;
using Dashboard.Backend.BLL.Repositories;
using Dashboard.Backend.BLL.Factory;
using Dashboard.Backend.BLL.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL
{
    /// <summary>
    /// Static holder for the extension method, so callers can write
    /// services.AddBLLServices(configuration) on their own service collection.
    /// </summary>
    public static class BLLServiceConfiguration
    {
        /// <summary>
        /// When one service type is registered more than once, single-instance injection gets the
        /// last registration, so adding a second mapping for an interface already listed here would
        /// replace the earlier one.
        /// </summary>
        public static IServiceCollection AddBLLServices(this IServiceCollection services, IConfiguration configuration)
        {
            // ================= Infrastructure =================
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
            // One instance keeps one key set for the whole app.
            services.AddSingleton<IMyMemoryCache, MyMemoryCache>();
            // Scoped, so each request resolves its own instance and nothing it reads from that
            // request carries over into another one.
            services.AddScoped<IUserFromJwtTokenService, UserFromJwtTokenService>();

            // ================= Page =================
            services.AddScoped<IPageService, PageService>();
            // Page service and repository are both scoped, so any dependency between them is
            // satisfied from the same request scope.
            services.AddScoped<IPageRepository, PageRepository>();

            // ================= Component =================
            services.AddScoped<IComponentManager, ComponentManager>();
            // Manager, service and repository share the scoped lifetime; if one of them were made
            // a singleton while depending on a scoped one, the Development scope check would throw
            // at resolution.
            services.AddScoped<IComponentService, ComponentService>();
            services.AddScoped<IComponentRepository, ComponentRepository>();

            // ================= Component Type =================
            services.AddScoped<IComponentTypeManager, ComponentTypeManager>();
            // Same manager, service and repository layering as the component group, all scoped.
            services.AddScoped<IComponentTypeService, ComponentTypeService>();
            services.AddScoped<IComponentTypeRepository, ComponentTypeRepository>();

            // ================= Container =================
            services.AddScoped<IContainerManager, ContainerManager>();
            // Container registrations follow the same scoped three-part layering.
            services.AddScoped<IContainerService, ContainerService>();
            services.AddScoped<IContainerRepository, ContainerRepository>();

            // ================= Page Component =================
            services.AddScoped<IPageComponentService, PageComponentService>();
            // Page component service and repository live per request like the page and component
            // types they sit between.
            services.AddScoped<IPageComponentRepository, PageComponentRepository>();



            // ================= Factory =================
            services.AddScoped<IPageComponentFactory, PageComponentFactory>();

            // ================= File =================
            services.AddScoped<IFileService, FileService>();
            // File service and repository are registered separately from the file managers below,
            // which sit under the file-type heading.
            services.AddScoped<IFileRepository, FileRepository>();

            // ================= File Type =================
            services.AddScoped<IFileTypeService, FileTypeService>();
            // File-type, file manager and menu registrations are grouped under this heading even
            // though they cover three areas.
            services.AddScoped<IFileTypeRepository, FileTypeRepository>();              
            services.AddScoped<IFileTypeManager, FileTypeManager>();
            services.AddScoped<IFileManager, FileManager>();            
            services.AddScoped<IMenuRepository, MenuRepository>();

            // Menu and setting services are scoped, one instance per request.
            services.AddScoped<IMenuService, MenuService>();
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<ISettingRepository, SettingRepository>();

            // Publishing pieces, from remote server settings and the sync client to versioning,
            // snapshot building and rollback, are all scoped, so the instances used during one
            // publish request are shared within it.
            services.AddScoped<IRemoteServerSettingsProvider, RemoteServerSettingsProvider>();
            services.AddScoped<IPublishService, PublishService>();
            services.AddScoped<IPublishRepository, PublishRepository>();
            services.AddScoped<IPublishSyncClient, PublishSyncClient>();
            services.AddScoped<IVersionService, VersionService>();
            services.AddScoped<IVersionRepository, VersionRepository>();
            services.AddScoped<IPageSnapshotBuilder, PageSnapshotBuilder>();
            services.AddScoped<IRollbackManager, RollbackManager>();
            // The production interface maps to a class named as a manager, so consumers must ask
            // for IProdService to get ProdManager.
            services.AddScoped<IProdService, ProdManager>();
            services.AddScoped<ISitemapService, SitemapService>();

            // ================= Page Type =================
            services.AddScoped<IPageTypeService, PageTypeService>();
            // Page types, forms, form data, mail, logging and localization are each scoped per
            // request.
            services.AddScoped<IPageTypeRepository, PageTypeRepository>();
            services.AddScoped<IFormDataService, FormDataService>();
            services.AddScoped<IFormDataRepository, FormDataRepository>();
            services.AddScoped<IMailService, MailService>();
            services.AddScoped<IFormManager, FormManager>();
            services.AddScoped<IFormRepository, FormRepository>();
            services.AddScoped<IFormService, FormService>();
            services.AddScoped<ILogManager, LogManager>();
            services.AddScoped<ILogService, LogService>();
            services.AddScoped<ILogRepository, LogRepository>();
            services.AddScoped<ILocalizationService, LocalizationService>();

            // Lives for the whole application, so it must not take scoped services directly in its
            // constructor or it would keep the first request's instances.
            services.AddSingleton<ICacheInvalidationService, CacheInvalidationService>();

            // Singleton — worker tek instance, request scope'larından ayrıyız.
            // Queue iki interface'in de aynı instance'ı olsun diye concrete register + factory proxy.
            services.AddSingleton<CacheInvalidationQueue>();
            // A plain interface-to-type registration would make the container build a second,
            // separate queue object, and items put in through the interface would never reach the
            // running worker.
            services.AddSingleton<ICacheInvalidationQueue>(sp => sp.GetRequiredService<CacheInvalidationQueue>());
            // Registering through a factory makes the host start and stop the very instance the
            // previous two lines hand out, rather than a fresh one.
            services.AddHostedService(sp => sp.GetRequiredService<CacheInvalidationQueue>());

            // Page service manager and captcha manager are scoped like the services they sit
            // beside.
            services.AddScoped<IPageServicesManager, PageServiceManager>();
            services.AddScoped<ICaptchaManager, CaptchaManager>();


            // ================= AUTH =================
            services.AddScoped<IAuthManager, AuthManager>();
            // Token helper, users, roles, claims and permissions are all scoped per request.
            services.AddScoped<ITokenHelper, TokenHelper>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IUserManager, UserManager>();
            services.AddScoped<IOperationClaimsRepository, OperationClaimsRepository>();
            services.AddScoped<IUserOperationClaimService, UserOperationClaimService>();
            services.AddScoped<IUserOperationClaimRepository, UserOperationClaimRepository>();
            services.AddScoped<IUserPermissionRepository, UserPermissionRepository>();
            // Authorization resolves a single policy provider, so this registration decides how
            // policy names used in attributes become policies.
            services.AddSingleton<IAuthorizationPolicyProvider, CustomPermissionPolicyProvider>();
            // Handlers are collected as a list and each registered handler is run, so this adds
            // the permission check next to any other handlers rather than replacing them.
            services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
            services.AddScoped<IRoleManager, RoleManager>();
            services.AddScoped<IRoleService, RoleService>();
            services.AddScoped<IRolePermissionService, RolePermissionService>();
            services.AddScoped<IRolePermissionRepository, RolePermissionRepository>();
            services.AddScoped<IOperationClaimService, OperationClaimService>();

            // ================= BACKUP =================
            services.AddScoped<Services.IBackupService, BackupService>();

            // ================= DASHBOARD =================
            services.AddScoped<IDashboardManager, DashboardManager>();

            // ================= API KEY =================
            services.AddScoped<IApiKeyManager, ApiKeyManager>();
            // API key service, repository and claim handling are scoped like the manager above
            // them.
            services.AddScoped<IApiKeyService, ApiKeyService>();
            services.AddScoped<IApiKeyRepository, ApiKeyRepository>();
            services.AddScoped<IApiKeyClaimService, ApiKeyClaimService>();
            services.AddScoped<IApiKeyClaimRepository, ApiKeyClaimRepository>();

            // Returning the same collection lets the caller keep chaining registrations.
            return services;
        }
    }

}
