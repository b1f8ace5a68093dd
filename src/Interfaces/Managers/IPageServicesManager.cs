/*
 * Gathers, for one page id, the component links used by a blog detail view.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.PageServices;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IPageServicesManager
    {
        GenericResponse<BlogDetailComponentLinksResponse> GetBlogDetailComponentLinks(int pageId);
    }
}
