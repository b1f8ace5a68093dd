/*
 * Contract for Page entities. It covers lookups by id, slug, parent slug or URL, walks through
 * parents and sub pages, slug and URL building, filtering of allowed pages against an HttpContext
 * or a list of ids, and add, update and delete. Some members wrap results in ServiceResult while
 * others return entities, lists or strings directly.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services;

public interface IPageService
{
    ServiceResult<List<Page>> GetPageListWithPredicate(Expression<Func<Page, bool>> filter);
    /// <summary>
    /// Projects each matching Page to TResult through the selector and returns a bare list.
    /// </summary>
    List<TResult> GetPageListWithPredicateWithSelect<TResult>(Expression<Func<Page, bool>> filter,Expression<Func<Page, TResult>> selector);
    Page GetPageById(int? id);
    List<Page> GetPageListByParentId(int? id);
    List<Page> GetRootPages();
    Page GetPageBySlug(string slug);
    /// <summary>
    /// defaultPublishStatus is 0 when omitted.
    /// </summary>
    Page GetPageBySlugAndParentSlug(string slug,string parentSlug,int defaultPublishStatus=0);
    List<string> GetActivePagesSlug();
    Page GetPageWithUrl(string url);
    string GetFullSlug(Page page);
    string GetFullUrlForPage(Page page);
    /// <summary>
    /// Overload taking a page id instead of a Page.
    /// </summary>
    string GetFullUrlForPage(int pageid);
    /// <summary>
    /// includeSelf chooses whether the given page itself is part of the returned list.
    /// </summary>
    List<Page> GetAllParentPages(Page page, bool includeSelf);
    int GetSubpageCount(Page page);
    /// <summary>
    /// All three flags default to false; the first two are nullable.
    /// </summary>
    ServiceResult<List<Page>> GetList(bool? isAutoCompleteSearch = false, bool? fullslug = false, bool withlang = false);
    List<Page> GetAllowedPages(List<Page> list, HttpContext httpContext);
    ServiceResult<List<T>> GetListWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props);
    ServiceResult<Page> GetById(int PageId, bool fullslug, bool isAutoCompleteSearch, bool withlang);
    Page UserLevelAllowedPageDetail(int? pageID, List<string> allowedPages);
    ServiceResult<Page> Add(Page Page);
    ServiceResult<Page> Update(Page Page);
    void UpdateRange(IEnumerable<Page> pages);
    ServiceResult<bool> Delete(Page page);
    ServiceResult<List<Page>> GetSubPageList(int parentID);
}
