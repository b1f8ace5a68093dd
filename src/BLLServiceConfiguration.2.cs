/*
 * Registers the business layer in the dependency injection container by mapping each interface to
 * its implementation. Most entries are scoped, so every consumer in one request scope shares a
 * single instance of each service, manager, factory or repository. The HTTP context accessor, the
 * cache invalidation service and queue, and the authorization policy provider and permission
 * handler are singletons and live as long as the application. The cache invalidation queue is
 * created once and then exposed both through its interface and as a hosted service, so both roles
 * use the same object.
 */
using Dashboard.Backend.BLL.Builders;
using Dashboard.Backend.BLL.Factory;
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
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.BLL.Services.Utilities;
using Dashboard.Backend.DAL;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dashboard.Backend.BLL
{
    /// <summary>
    /// Static so that AddBLLServices can be an extension method and be called as
    /// services.AddBLLServices(configuration).
    /// </summary>
    public static class BLLServiceConfiguration
    {/// <summary>
     /// Registers BLL (Business Logic Layer) services.
     /// This includes services, repositories, managers, authorization handlers, and policy providers.
     /// </summary>
     /// <param name="services">Service collection to register BLL services with.</param>
     /// <param name="configuration">Application configuration instance.</param>
     /// <returns>The service collection for method chaining.</returns>
        public static IServiceCollection AddBLLServices(this IServiceCollection services, IConfiguration configuration)
        {
            // HttpContextAccessor reads the current HttpContext from the async flow rather than
            // from its own fields, so one singleton serves every request; scoped services that
            // need the current request can depend on IHttpContextAccessor.
            services.AddSingleton<IHttpContextAccessor, HttpContextAccessor>();
            // Page Services
            services.AddScoped<IPageService, PageService>();
            services.AddScoped<IPageRepository, PageRepository>();

            // Component Services
            services.AddScoped<IComponentManager, ComponentManager>();
            // Scoped means one ComponentService per request scope, shared by every consumer in
            // that scope and disposed when the scope ends; a singleton must not take it as a
            // constructor dependency.
            services.AddScoped<IComponentService, ComponentService>();
            services.AddScoped<IComponentRepository, ComponentRepository>();

            // ComponentType Services
            services.AddScoped<IComponentTypeManager, ComponentTypeManager>();
            services.AddScoped<IComponentTypeService, ComponentTypeService>();
            services.AddScoped<IComponentTypeRepository, ComponentTypeRepository>();

            // Container Services
            services.AddScoped<IContainerManager, ContainerManager>();
            services.AddScoped<IContainerService, ContainerService>();
            services.AddScoped<IContainerRepository, ContainerRepository>();

            // PCOM Services
            services.AddScoped<IPageComponentService, PageComponentService>();
            services.AddScoped<IPageComponentRepository, PageComponentRepository>();
            // The factory is scoped like the services around it, so any scoped dependency it
            // receives belongs to the same request.
            services.AddScoped<IPageComponentFactory, PageComponentFactory>();

            // File Services
            services.AddScoped<IFileService, FileService>();
            services.AddScoped<IFileRepository, FileRepository>();


            // FileType Services
            services.AddScoped<IFileTypeService, FileTypeService>();
            services.AddScoped<IFileTypeRepository, FileTypeRepository>();
            services.AddScoped<IFileTypeManager, FileTypeManager>();
            services.AddScoped<IFileManager, FileManager>();

           
            //Menu
            services.AddScoped<IMenuRepository, MenuRepository>();
            services.AddScoped<IMenuService, MenuService>();
            
            //Settings
            services.AddScoped<ISettingService, SettingService>();
            services.AddScoped<ISettingRepository, SettingRepository>();

            // Publish
            services.AddScoped<IPublishService, PublishService>();
            services.AddScoped<IPublishRepository, PublishRepository>();
            services.AddScoped<IPublishSyncClient, PublishSyncClient>();

            // Versions
            services.AddScoped<IVersionService, VersionService>();
            services.AddScoped<IVersionRepository, VersionRepository>();

            // PageSnapshotBuilder
            services.AddScoped<IPageSnapshotBuilder, PageSnapshotBuilder>();

            // RollbackManager
            services.AddScoped<IRollbackManager, RollbackManager>();

            //Prod Service
            services.AddScoped<IProdService, Managers.ProdManager>();


            //Sitemap
            services.AddScoped<ISitemapService, SitemapService>();


            //PageTypes
            services.AddScoped<IPageTypeService, PageTypeService>();
            services.AddScoped<IPageTypeRepository, PageTypeRepository>();


            //FormData
            services.AddScoped<IFormDataService, FormDataService>();
            services.AddScoped<IFormDataRepository, FormDataRepository>();

            //Mail
            services.AddScoped<IMailService, MailService>();

            //FormManager
            services.AddScoped<IFormManager, FormManager>();

            //Form
            services.AddScoped<IFormRepository, FormRepository>();
            services.AddScoped<IFormService, FormService>();

            //Logs
            services.AddScoped<ILogManager, LogManager>();
            services.AddScoped<ILogService, LogService>();
            services.AddScoped<ILogRepository, LogRepository>();

            // Registered once, outside any group, and scoped like its neighbours.
            services.AddScoped<ILocalizationService, LocalizationService>();

            //Cache
            services.AddSingleton<ICacheInvalidationService, CacheInvalidationService>();

            //Cache Invalidation Queue
            services.AddSingleton<CacheInvalidationQueue>();
            // The concrete CacheInvalidationQueue singleton registered just above is the only
            // instance; this factory returns that same object for ICacheInvalidationQueue instead
            // of constructing another.
            services.AddSingleton<ICacheInvalidationQueue>(sp => sp.GetRequiredService<CacheInvalidationQueue>());
            // The factory makes the host start the existing singleton. A plain
            // AddHostedService<CacheInvalidationQueue>() would construct a second instance, and
            // items added through ICacheInvalidationQueue would not reach the instance the host
            // runs.
            services.AddHostedService<CacheInvalidationQueue>(sp => sp.GetRequiredService<CacheInvalidationQueue>());

            //PageServicesManager
            services.AddScoped<IPageServicesManager, PageServiceManager>();

            //Captcha
            services.AddScoped<ICaptchaManager, CaptchaManager>();

            //Auth Services
            services.AddScoped<IAuthManager, AuthManager>();
            // The authentication and authorization types below are scoped, apart from the policy
            // provider and the permission handler.
            services.AddScoped<ITokenHelper, TokenHelper>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IUserRepository, UserRepository>();
            services.AddScoped<IUserManager, UserManager>();
            services.AddScoped<IOperationClaimsRepository, OperationClaimsRepository>();
            services.AddScoped<IUserOperationClaimService, UserOperationClaimService>();
            services.AddScoped<IUserOperationClaimRepository, UserOperationClaimRepository>();
            services.AddScoped<IUserPermissionRepository, UserPermissionRepository>();
            // AddAuthorization registers its default provider with TryAdd, so either the default
            // is skipped or this later registration wins on a single resolve; both ways this
            // custom provider is the one used. As a singleton it cannot take scoped repositories
            // in its constructor.
            services.AddSingleton<IAuthorizationPolicyProvider, CustomPermissionPolicyProvider>();
            // Authorization handlers are resolved as a collection, so this adds PermissionHandler
            // next to any other handlers rather than replacing them; it is a singleton and cannot
            // receive scoped dependencies through its constructor.
            services.AddSingleton<IAuthorizationHandler, PermissionHandler>();
            services.AddScoped<IRoleManager, RoleManager>();
            services.AddScoped<IRoleService, RoleService>();
            services.AddScoped<IRolePermissionService, RolePermissionService>();
            services.AddScoped<IRolePermissionRepository, RolePermissionRepository>();
            services.AddScoped<IOperationClaimService, OperationClaimService>();
            services.AddScoped<Services.IBackupService, Services.BackupService>();
            services.AddScoped<IDashboardManager, DashboardManager>();

            //Api Key Services
            services.AddScoped<IApiKeyManager, ApiKeyManager>();
            services.AddScoped<IApiKeyService, ApiKeyService>();
            services.AddScoped<IApiKeyRepository, ApiKeyRepository>();
            services.AddScoped<IApiKeyClaimService, ApiKeyClaimService>();
            services.AddScoped<IApiKeyClaimRepository, ApiKeyClaimRepository>();

            // Returns the same collection it received so that more registrations can be chained
            // after it.
            return services;
        }

    }
}
