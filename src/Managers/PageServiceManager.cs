/*
 * Builds the link list for a page's blog detail component. It loads the page's active
 * page-component rows as flat PcomNode records, then walks their parent and child links by slug in
 * memory. The walk goes from the blog-detay node to its item_links child, then reads each link's
 * item_id, item_title and item_order values. The result is wrapped in a GenericResponse whose
 * success flag shows whether the blog detail node was found.
 */
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.PageServices;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Managers;

public class PageServiceManager : IPageServicesManager
{
        private readonly IMyMemoryCache _myMemoryCache;
        private readonly ILogger<PageServiceManager> _logger;
        private readonly IPageService _pageService;
        private readonly IPageComponentService _pageComponentService;
        private readonly IComponentService _componentService;
        private readonly ISettingService _settingService;
        private readonly IConfiguration _configuration;
        private static readonly object _locker = new object();
        public PageServiceManager(IMyMemoryCache myMemoryCache, IPageService pageService, IPageComponentService pageComponentService, IComponentService componentService, IConfiguration configuration, ILogger<PageServiceManager> logger, ISettingService settingService)
    {
        _myMemoryCache = myMemoryCache;
        _pageService = pageService;
        _pageComponentService = pageComponentService;
        _componentService = componentService;
        _configuration = configuration;
        _logger = logger;
        _settingService = settingService;
    }
	
	
	    public GenericResponse<BlogDetailComponentLinksResponse> GetBlogDetailComponentLinks(int pageId)
    {
        var response = new GenericResponse<BlogDetailComponentLinksResponse>()
        {
            data = new BlogDetailComponentLinksResponse()
        };
        // Only rows of this page with status 1 are loaded. Each row is cut down to id, parent,
        // order, value and the slug of its joined component. A null Data result becomes an empty
        // list, so every later lookup just finds nothing.
        var pcoms = _pageComponentService.GetListWithType<PcomNode>(t => t.PCOM_PageID == pageId && t.PCOM_Status == 1,
            t => new PcomNode(
                t.PCOM_ID,
                t.PCOM_ParentID,
                t.PCOM_Order,
                t.PCOM_Value,
                t.PComponent!.COM_Slug!
            )).Data ?? new List<PcomNode>();

        // Returns the first row whose ParentId is the parent's Id and whose slug matches. A null
        // parent yields null, so chained lookups such as Child(Child(x, a), b) stop quietly at the
        // first missing level.
        PcomNode? Child(PcomNode? parent, string slug) =>
            parent is null ? null :
            pcoms.FirstOrDefault(t => t.ParentId == parent.Id && t.Slug == slug);

        var blogDetail = pcoms.FirstOrDefault(t => t.Slug == "blog-detay");
        // Without a blog-detay node the response goes back with success unset and an empty data
        // object.
        if (blogDetail == null)
        {
            response.message = "Blog detay bileşeni bulunamadı";
            return response;

        }
        var linksPcom = Child(blogDetail, "item_links");
        // The loop runs only when item_links exists and has at least one item_link child. A
        // missing item_links gives a null here through Child.
        if (Child(linksPcom, "item_link") != null)
        {
            // Every child of item_links is taken here whatever its slug, sorted by Order; rows
            // with a null Order sort first.
            foreach (var itemLink in pcoms.Where(t => t.ParentId == linksPcom.Id)
                                          .OrderBy(t => t.Order))
            {
                // A missing or non-numeric item_order leaves itemOrder at 0, e.g. "3" gives 3
                // while "x" or no node gives 0.
                int.TryParse(Child(itemLink, "item_order")?.Value, out var itemOrder);
             
                response.data.List.Add(new BlogDetailComponentLinksResponseItem() 
                { 
                     Id = Child(itemLink, "item_id")?.Value ?? "",
                     Title= Child(itemLink, "item_title")?.Value ?? "",
                     Order= itemOrder
                });

            }
        }

        // Success is true even when no links were added.
        response.success = true;
        return response;
    }
    /// <summary>
    /// Flat projection of a page-component row; ParentId links rows into a tree and Slug identifies
    /// the component type.
    /// </summary>
    private sealed record PcomNode(
          int Id,
          int? ParentId,
          int? Order,
          string? Value,
          string? Slug);
}
