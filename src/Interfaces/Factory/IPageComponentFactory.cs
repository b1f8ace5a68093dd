/*
 * Declares how page-component view models are built, either from stored page components or from a
 * bare component, with a flag choosing whether passive entries are kept.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Factory
{
    public interface IPageComponentFactory
    {
        PageComponentModel CreateFromPcom(PageComponent pcom, bool includePassives);
        List<PageComponentModel> CreateFromPcomList(List<PageComponent> topLevelPcoms, int pageId, bool includePassives);
        /// <summary>
        /// isFirstItem defaults to true, so callers that omit it get first-item handling.
        /// </summary>
        PageComponentModel CreateFromComponent(Component component, bool isFirstItem = true);
    }
}
