/*
 * Contract for turning page component entities, either one or a page's top-level list, and bare
 * components into PageComponentModel view models, with an includePassives switch on the
 * page-component paths.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.BLL.Factory.PageComponentFactory;

namespace Dashboard.Backend.BLL.Interfaces.Factory;

public interface IPageComponentFactory
{
    PageComponentModel CreateFromPcom(PageComponent pcom, bool includePassives);

    List<PageComponentModel> CreateFromPcomList(List<PageComponent> topLevelPcoms, int pageId, bool includePassives);

    PageComponentModel CreateFromComponent(Component component, bool isFirstItem = true);
}
