/*
 * Resolves site pages against a self-referencing page table, where each page points to its parent
 * through PAG_ParentID, and enriches page entities for callers. URLs are built by walking up the
 * parent chain and joining slugs root first with "/". Incoming request paths are matched back to a
 * page by rebuilding each candidate's URL the same way. Claim-based access is checked against the
 * page and its ancestors. Nearly every lookup goes through the two injected repositories, and a
 * page's tree is walked with one repository query per ancestor.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.Json;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Holds no per-request state; the repositories are the only shared dependencies, so every
    /// method reads the store afresh.
    /// </summary>
    public class PageService : Interfaces.Services.IPageService
    {
        private readonly Interfaces.Repositories.IPageRepository _pageRepository;
        private readonly Interfaces.Repositories.IPageTypeRepository _pageTypeRepository;

        public PageService(Interfaces.Repositories.IPageRepository pageRepository, Interfaces.Repositories.IPageTypeRepository pageTypeRepository)
        {
            _pageRepository = pageRepository;
            _pageTypeRepository = pageTypeRepository;
        }

        /// <summary>
        /// Only pages with PAG_Status above zero count as active; when none exist a new empty list
        /// is returned rather than null.
        /// </summary>
        public List<string> GetActivePagesSlug()
        {
            List<string> pageSlugs = _pageRepository.GetList(t => t.PAG_Status > 0).Select(t => t.PAG_Slug).ToList();

            if (pageSlugs.Any()) return pageSlugs;
            return new List<string>();
        }

        /// <summary>
        /// Maps a request path to a page, or null when no candidate page matches. Example:
        /// "/en/about/team/?ref=x" loses the query to become "en/about/team". The last segment
        /// "team" is the slug, and a page with that slug is returned when its rebuilt URL equals
        /// "en/about/team" ignoring case.
        /// </summary>
        public Page GetPageWithUrl(string url)
        {
            // The bare language prefix "en" is treated as a request for the homepage under it.
            if (url == "en")
                url = "en/homepage";
            if (url.Contains('?'))
                url = url.Split('?').FirstOrDefault();
            
            url = url.Trim('/');
            List<string> urlParcalari = url.Split('/').ToList();
            if (!urlParcalari.Any())
                return null;
            
            // After this, urlParcalari holds only the parent segments, which are checked against
            // the excluded names below.
            string slug = urlParcalari.Last();
            urlParcalari.RemoveAt(urlParcalari.Count -1);

            Page? page = new Page();
            // A path with any of these four segments among its parent parts is never resolved
            // here.
            if (urlParcalari.Any(t=> t=="egitmenler" || t == "danismanlar" || t == "yoneticiler" || t == "uzmanlar"))
                return null;

            // Several pages can share a slug under different parents, so each candidate's full URL
            // is rebuilt and compared.
            foreach (Page? pageObj in _pageRepository.GetList(t => t.PAG_Slug == slug).ToList())
            {
                string dbUrl = GetFullUrlForPage(pageObj);
                // These prefixes are removed from the rebuilt URL only, not from the requested
                // url.
                foreach (string removableItem in new[] { "landing/", "blog/", "video/", "podcast/" })
                {
                    dbUrl = dbUrl.Replace(removableItem, string.Empty);
                }

                //Üst sayfalarda pasif olanı var mı yok mu kontrol et
                List<Page> anaSayfalar = GetAllParentPages(pageObj);
                // Only ancestors are checked, since GetAllParentPages excludes the page itself by
                // default.
                bool UstSayfalarPasifMi = anaSayfalar.Any(p => p.PAG_Status == 0);
                
                // A candidate with a type-6 ancestor ends the whole search, so later candidates
                // with the same slug are not examined.
                if (anaSayfalar.Any(p => p.PAG_TypeID.GetValueOrDefault(0) == 6))
                    break;
                
                if (dbUrl.Equals(url, StringComparison.OrdinalIgnoreCase) && !UstSayfalarPasifMi)
                {
                    page = pageObj;
                    break;
                }
            }
            
            // page starts as a new Page whose PAG_ID stays 0 unless a candidate matched, so PAG_ID
            // 0 means no match.
            if (page == null || page.PAG_ID == 0)
                return null;

            return page;
        }

        /// <summary>
        /// Returns null for a null page, otherwise the page's slug prefixed by its ancestors'
        /// slugs.
        /// </summary>
        public string GetFullUrlForPage(Page page)
        {
                string retVal;
            if (page != null)
            {
                retVal = page.PAG_Slug;
                while (page != null && page.PAG_ParentID.HasValue)
                {
                    // The parent is loaded with its PageSubList so the check below can see whether
                    // it has children.
                    page = _pageRepository.Table(t => t.PAG_ID == page.PAG_ParentID.Value).Include(t => t.PageSubList).FirstOrDefault();
                    if (page != null)
                    {
                        retVal = page.PAG_Slug + "/" + retVal;
                        // The walk stops at the first loaded parent whose PageSubList is empty, so
                        // ancestors above it are left out of the URL.
                        if(!page.PageSubList.Any())
                            break;
                    }
                }

            return retVal;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Returns ancestors ordered root first, with the page itself last when includeSelf is
        /// true. The walk ends at a parent id with no row (0 is stored as "no parent").
        /// </summary>
        public List<Page> GetAllParentPages(Page page, bool includeSelf = false)
        {
            List<Page> parentPages = new List<Page>();
            if(includeSelf)
                parentPages.Add(page);
            
            while (page.PAG_ParentID.HasValue)
            {
                // The projection loads only six columns, so the returned ancestors carry defaults
                // for every other property. The page variable is reassigned to each parent in
                // turn.
                page = _pageRepository.GetList(t => t.PAG_ID == page.PAG_ParentID.Value)
                    .Select(t => new Page
                    {
                        PAG_ID = t.PAG_ID,
                        PAG_Status = t.PAG_Status,
                        PAG_Slug = t.PAG_Slug,
                        PAG_Title = t.PAG_Title,
                        PAG_ParentID = t.PAG_ParentID,
                        PAG_TypeID = t.PAG_TypeID
                    })
                    .FirstOrDefault();
                // A parent id that matches no row ends the walk, which is how a stored 0
                // terminates it.
                if (page == null)
                    break;
                parentPages.Add(page);
            }

            // Ancestors are collected nearest first, so reversing puts the root at index 0.
            parentPages.Reverse();
            return parentPages;
        }

        public Page GetPageById(int? id)
        {
            return _pageRepository.Table(t => t.PAG_ID == id).FirstOrDefault();
        }

        public Page GetPageBySlug(string slug)
        {
            return _pageRepository.Get(p => p.PAG_Slug == slug);
        }

        /// <summary>
        /// Returns active children only, each with Preview set to its full URL. The ServiceResult
        /// is built but only its Data is returned, and Data is assigned only when at least one
        /// child exists.
        /// </summary>
        public List<Page> GetPageListByParentId(int? id)
        {
            var result = new ServiceResult<List<Page>>();
            var pages = _pageRepository.GetList(t => t.PAG_ParentID == id && t.PAG_Status > 0)
                .Select(t => new Page
                {
                    PAG_ID = t.PAG_ID,
                    PAG_Title = t.PAG_Title,
                    PAG_Slug = t.PAG_Slug,
                    PAG_ParentID = t.PAG_ParentID,
                    PAG_TypeID = t.PAG_TypeID,
                    PAG_CreateDate = t.PAG_CreateDate,
                    PAG_OnlineDate = t.PAG_OnlineDate,
                    PAG_OfflineDate = t.PAG_OfflineDate,
                    PAG_PublishStatus = t.PAG_PublishStatus,
                    PAG_ShowInSitemap = t.PAG_ShowInSitemap,
                    PAG_Order = t.PAG_Order,
                    PAG_Status = t.PAG_Status,
                    Preview = GetFullUrlForPage(t)
                })
                .ToList();
            if (pages.Any())
            {
                result.Data = pages;
                result.Success = true;
            }
            return result.Data;
        }

        /// <summary>
        /// Builds the slug path by repeated single-row lookups until a parent id matches nothing.
        /// Example: "team" under "about" under "en" collects team, about, en, then reverses to
        /// "en/about/team". Unlike GetFullUrlForPage, it does not stop at parents without children.
        /// </summary>
        public string GetFullSlug(Page page)
        {
            List<string> urlParcalari = new List<string>();
            var parentpage = _pageRepository.Get(t => t.PAG_ID == page.PAG_ParentID);            
            urlParcalari.Add(page.PAG_Slug);
            while (parentpage != null)
            {
                urlParcalari.Add(parentpage.PAG_Slug);
                parentpage = _pageRepository.Get(t => t.PAG_ID == parentpage.PAG_ParentID);
            }
            urlParcalari.Reverse();
            return string.Join("/", urlParcalari);
        }

        /// <summary>
        /// An empty or null parentSlug drops the parent condition. The match also requires
        /// PAG_PublishStatus to equal defaultPublishStatus, which is 0 unless given.
        /// </summary>
        public Page GetPageBySlugAndParentSlug(string slug, string parentSlug, int defaultPublishStatus = 0)
        {      
            // parentSlug is compared with each candidate's own parent, so a slug shared under
            // several parents finds the page under the named one; no match gives null.
            return _pageRepository.Get(t =>
                t.PAG_Slug == slug && (!string.IsNullOrEmpty(parentSlug) ? t.ParentPage.PAG_Slug == parentSlug : true)
                && t.PAG_PublishStatus == defaultPublishStatus);
        }

        /// <summary>
        /// Plain list for direct callers; callers through IPageService reach the explicit
        /// implementation below instead.
        /// </summary>
        public List<Page> GetPageListWithPredicate(Expression<Func<Page,bool>> filter)
        {
            return _pageRepository.Table(filter).ToList();
        }
        /// <summary>
        /// Always reports Success true, including for an empty result.
        /// </summary>
        ServiceResult<List<Page>> Interfaces.Services.IPageService.GetPageListWithPredicate(Expression<Func<Page, bool>> filter)
        {
            var data = _pageRepository.Table(filter).ToList();
            return new ServiceResult<List<Page>>{Data = data, Success = true};
        }

        /// <summary>
        /// Applies the filter and then the projection to the queryable before materialising, so
        /// only the selected shape is returned.
        /// </summary>
        public List<TResult> GetPageListWithPredicateWithSelect<TResult>(Expression<Func<Page, bool>> filter, Expression<Func<Page, TResult>> selector)
        {
            return _pageRepository.Table(filter).Select(selector).ToList();
        }

        /// <summary>
        /// Enriches every page with its type, full slug, components and language list. fullslug is
        /// not read here. A page whose type id matches no PageType gets no components.
        /// </summary>
        public ServiceResult<List<Page>> GetList(bool? isAutoCompleteSearch = false, bool? fullslug = false, bool withlang = false)
        {
            // Page types are loaded once and matched in memory, while GetFullSlug still queries
            // once per ancestor of every page.
            IList<Page> list = _pageRepository.GetList();
            IList<PageType> pageTypes = _pageTypeRepository.GetList();
            foreach (var item in list)
            {
                var pageType = pageTypes.FirstOrDefault(x => x.PGT_ID == item.PAG_TypeID);
                item.PageType = pageType;
                // Preview always holds the full slug path here.
                item.Preview = GetFullSlug(item);
                if (pageType?.PGT_Components != null)
                    item.PageComponents = pageType.PGT_Components.Split(',');
                // Pages without stored language data get a serialized LanguageList built from
                // their own id.
                item.PAG_Language = string.IsNullOrEmpty(item.PAG_Language) ? System.Text.Json.JsonSerializer.Serialize(new LanguageList(item.PAG_ID)) : item.PAG_Language;
                item.HasSubPage = pageType?.PGT_HasSubPage;
                // When both flags are set, the two suffixes stack: "Title - (path) (lang)".
                if (isAutoCompleteSearch.GetValueOrDefault())
                {
                    item.PAG_Title = item.PAG_Title + " - (" + item.Preview + ")";
                }
                if (withlang)
                {
                    item.PAG_Title = item.PAG_Title + " (" + item.PAG_Lang + ")";
                }
            }
            return new ServiceResult<List<Page>> { Data = list.ToList(), Success = true };
        }

        public List<Page> GetAllowedPages(List<Page> list, HttpContext httpContext)
        {
            // Allowed page ids come from the user's claims of type "Pages".
            List<string> pageidstr = httpContext.User.Claims.Where(t => t.Type == "Pages").Select(s => s.Value).ToList();
            // A user with no such claims gets the list back unfiltered.
            if (pageidstr.Count > 0)
            {
                List<Page> pages = new List<Page>();
                foreach (Page item in list)
                {
                    Page allowedPage = UserLevelAllowedPageDetail(item.PAG_ID, pageidstr);
                    if (allowedPage != null)
                        pages.Add(item);
                }
                list = pages;
            }

            return list;
        }
        /// <summary>
        /// Returns the page when its id, or the id of any ancestor, is among the allowed ids,
        /// otherwise null. Example: claims ["5"] and page 12 whose parent is 5 returns page 12.
        /// </summary>
        public Page UserLevelAllowedPageDetail(int? pageID, List<string> allowedPages)
        {
            List<int> allowedPageIds = new List<int>();
            try
            {
                // If any claim value fails to parse, the assignment never happens and the allowed
                // list stays empty, so only direct failures are possible afterwards.
                allowedPageIds = allowedPages.Select(t => int.Parse(t)).ToList();
            }
            catch
            {
            }

            // A missing id is looked up as 0.
            if (!pageID.HasValue)
                pageID = 0;
            Page page = _pageRepository.GetPageWithParentAndChilds(pageID.Value);
            if (page == null)
                return null;

            if (!allowedPageIds.Any(t => t.Equals(pageID)))
            {
                var ancestor = page;                
                while (ancestor != null)
                {                    
                    // Each step loads the next parent, and the walk ends when a page has no parent
                    // id or the lookup returns null.
                    ancestor = ancestor.PAG_ParentID.HasValue ? _pageRepository.GetPageWithParent(ancestor.PAG_ParentID.Value) : null;
                    if (ancestor != null && allowedPageIds.Any(t => t.Equals(ancestor.PAG_ID)))
                        return page;
                }
                return null;
            }


            return page;
        }
        public ServiceResult<List<T>> GetListWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props)
        {
            var list = _pageRepository.GetListWithType(filter, props);            
            return new ServiceResult<List<T>> { Data = list, Success = true };
        }

        public string GetFullUrlForPage(int pageid)
        {
            // Only id, slug and parent id are loaded, which is all the URL builder reads from the
            // starting page.
            var page = _pageRepository.Table(t => t.PAG_ID == pageid).Select(t => new Page { PAG_ID = t.PAG_ID, PAG_Slug = t.PAG_Slug, PAG_ParentID = t.PAG_ParentID }).FirstOrDefault();
            return GetFullUrlForPage(page);
        }

        /// <summary>
        /// Counts active direct children only.
        /// </summary>
        public int GetSubpageCount(Page page)
        {
            return _pageRepository.Table(t => t.PAG_ParentID == page.PAG_ID && t.PAG_Status > 0).Count();
        }

        public List<Page> GetRootPages()
        {
            // A parent id of null or 0 both mark a root. Rows are materialised first so that
            // GetFullUrlForPage can run for each one in memory.
            return _pageRepository.GetList(t => (t.PAG_ParentID == null || t.PAG_ParentID == 0) && t.PAG_Status > 0).ToList().Select(t => new Page { PAG_ID = t.PAG_ID, PAG_ParentID = t.PAG_ParentID, PAG_RedirectUrl = t.PAG_RedirectUrl, PAG_Title = t.PAG_Title, PAG_Slug = t.PAG_Slug, Preview = GetFullUrlForPage(t), PAG_ShowInSitemap = t.PAG_ShowInSitemap }).ToList();
        }
        
        /// <summary>
        /// A missing page gives Success false with no Data. An exception during enrichment is
        /// swallowed, and the page is returned with only the fields set before it and Success true.
        /// </summary>
        public ServiceResult<Page> GetById(int PageId, bool fullslug, bool isAutoCompleteSearch, bool withlang)
        {
            Page page = _pageRepository.Get(x => x.PAG_ID == PageId);
            if (page is null)
                return new ServiceResult<Page> { Success = false };

            try
            {
                // The nullable type id goes through ToString and int.Parse, so a page without a
                // type id fails here and skips all enrichment below.
                PageType pageType = _pageTypeRepository.Get(x => x.PGT_ID == int.Parse(page.PAG_TypeID.ToString()));
                // PageSubList includes children of every status.
                page.PageSubList = _pageRepository.GetList(t => t.PAG_ParentID == page.PAG_ID).ToList();

                if (pageType != null)
                {
                    page.PageType = pageType;
                    page.PageComponents = pageType.PGT_Components?.Split(',');
                    page.PAG_Language = string.IsNullOrEmpty(page.PAG_Language) ? JsonConvert.SerializeObject(new LanguageList(page.PAG_ID)) : page.PAG_Language;
                    page.HasSubPage = pageType.PGT_HasSubPage;
                }
                page.Preview = GetFullSlug(page);
                if (fullslug)
                {
                    // With fullslug, PAG_Slug is overwritten by the full path, so the returned
                    // entity no longer holds the bare slug.
                    page.PAG_Slug = page.Preview;
                }
                if (isAutoCompleteSearch)
                {
                    page.PAG_Title = page.PAG_Title + " - (" + page.Preview + ")";
                }
                if (withlang)
                {
                    page.PAG_Title = page.PAG_Title + " (" + page.PAG_Lang + ")";
                }
            }
            catch 
            {
            }
            return new ServiceResult<Page> { Data = page, Success = true };
        }

        /// <summary>
        /// Success is true only when the repository returns the added entity; a null return leaves
        /// Success unset and Data empty.
        /// </summary>
        public ServiceResult<Page> Add(Page Page)
        {
            var retVal = new ServiceResult<Page>();
            var result = _pageRepository.Add(Page);
            if (result != null)
            {
                retVal.Success = true;
                retVal.Data = result;
            }
            return retVal;
        }

        public ServiceResult<Page> Update(Page Page)
        {
            var retVal = new ServiceResult<Page>();
            // Same contract as Add: a null result from the repository leaves Success unset.
            var result = _pageRepository.Update(Page);
            if (result != null)
            {
                retVal.Success = true;
                retVal.Data = result;
            }
            return retVal;
        }

        public void UpdateRange(IEnumerable<Page> pages)
        {
            _pageRepository.UpdateRange(pages);
        }

        /// <summary>
        /// Any exception from the repository is caught and reported as Success false and Data
        /// false, with the exception itself discarded.
        /// </summary>
        public ServiceResult<bool> Delete(Page page)
        {
            var retVal = new ServiceResult<bool>();
            try
            {
                _pageRepository.Delete(page);
                retVal.Success = true;
                retVal.Data = true;
            }
            catch (Exception ex)
            {
                retVal.Success = false;
                retVal.Data = false;
            }
            return retVal;
        }

        /// <summary>
        /// Unlike GetPageListByParentId, children of every status are returned. Data is an empty
        /// list rather than null when there are none, but Success is set only when at least one
        /// child is found.
        /// </summary>
        public ServiceResult<List<Page>> GetSubPageList(int parentID)
        {
            var result = new ServiceResult<List<Page>>();
            result.Data = new List<Page>();
            var pages = _pageRepository.GetList(t => t.PAG_ParentID == parentID).ToList();
            if (pages.Any())
            {
                result.Data = pages;
                result.Success = true;
            }
            return result;
        }
    }
}
