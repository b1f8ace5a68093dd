/*
 * Declares page lookup, slug and URL building, hierarchy navigation, per-request page filtering
 * and writes for Page entities. Lookups work by id, slug, parent, URL or expression filter, and
 * the generic members project pages through a selector expression. Some members return
 * ServiceResult wrappers and others return bare pages, lists or strings, so callers must check
 * which form each one gives back.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;
using System.Linq.Expressions;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageService
    {
        ServiceResult<List<Page>> GetPageListWithPredicate(Expression<Func<Page, bool>> filter);
        List<TResult> GetPageListWithPredicateWithSelect<TResult>(
        Expression<Func<Page, bool>> filter,
        Expression<Func<Page, TResult>> selector);
        Page GetPageById(int? id);
        List<Page> GetPageListByParentId(int? id);
        List<Page> GetRootPages();
        Page GetPageBySlug(string slug);
        /// <summary>
        /// The int publish status defaults to 0 when the caller leaves it out.
        /// </summary>
        Page GetPageBySlugAndParentSlug(string slug, string parentSlug, int defaultPublishStatus = 0);
        List<string> GetActivePagesSlug();
        Page GetPageWithUrl(string url);
        string GetFullSlug(Page page);
        string GetFullUrlForPage(Page page);
        /// <summary>
        /// GetFullUrlForPage is overloaded to take either a Page or only its id.
        /// </summary>
        string GetFullUrlForPage(int pageid);
        /// <summary>
        /// The list element type is a nullable Page.
        /// </summary>
        List<Page?>GetAllParentPages(Page page, bool includeSelf);
        int GetSubpageCount(Page page);
        ServiceResult<List<Page>> GetList(bool? isAutoCompleteSearch = false, bool? fullslug = false, bool withlang = false);
        /// <summary>
        /// Takes a supplied page list together with the current HttpContext, which ties this member
        /// to an ASP.NET Core request.
        /// </summary>
        List<Page> GetAllowedPages(List<Page> list, HttpContext httpContext);
        ServiceResult<List<T>> GetListWithType<T>(Expression<Func<Page, bool>> filter, Expression<Func<Page, T>> props);
        ServiceResult<Page?> GetById(int PageId, bool fullslug, bool isAutoCompleteSearch, bool withlang);
        /// <summary>
        /// Takes a nullable page id and a list of nullable strings, and returns a nullable Page
        /// without a ServiceResult wrapper.
        /// </summary>
        Page? UserLevelAllowedPageDetail(int? pageID, List<string?> allowedPages);
        ServiceResult<Page> Add(Page Page);
        ServiceResult<Page> Update(Page Page);
        void UpdateRange(IEnumerable<Page> pages);
        ServiceResult<bool> Delete(Page page);
        ServiceResult<List<Page>?> GetSubPageList(int parentID);
    }
}
