/*
 * Holds the dependencies passed to the constructor, which are a memory cache, page, component and
 * setting services, configuration and a logger. It also holds one static lock object that is
 * shared by every instance of the class.
 */
using AutoMapper;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Dashboard.PageService;
using Dashboard.Backend.BLL.DTO.Dashboard.PageServiceSetting;
using Dashboard.Backend.BLL.DTO.Request.PageService;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Runtime.ExceptionServices;

namespace Dashboard.Backend.BLL.Managers
{
    public class PageServiceManager : IPageServicesManager
    {
        private readonly IMyMemoryCache _myMemoryCache;
        private readonly ILogger<PageServiceManager> _logger;
        private readonly IPageService _pageService;
        private readonly IComponentService _componentService;
        private readonly ISettingService _settingService;
        private readonly IConfiguration _configuration;
        public PageServiceManager(IMyMemoryCache myMemoryCache, IPageService pageService, IComponentService componentService, IConfiguration configuration, ILogger<PageServiceManager> logger, ISettingService settingService)
        {
            _myMemoryCache = myMemoryCache;
            _pageService = pageService;
            _componentService = componentService;
            _configuration = configuration;
            _logger = logger;
            _settingService = settingService;
        }
        /// <summary>
        /// Because the field is static, all instances share a single lock. Because it is readonly,
        /// the reference they lock on can never change.
        /// </summary>
        private static readonly object _locker = new object();
    }
}
