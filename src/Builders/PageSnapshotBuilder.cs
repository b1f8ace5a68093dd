/*
 * Assembles a snapshot model of one page: the page row with its optional page type, then the
 * page's container tree, where each container carries its top-level page components with their
 * nested children. BuildAsync drives the flow. MapContainer recurses through sub-containers and
 * calls BuildTopLevelPcoms for each one, which asks the publish repository for the child tree of
 * each component. One DashboardContext is opened per build, passed down through every call, and
 * disposed when BuildAsync returns.
 */
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Interfaces.Builders;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using static Entities.Dtos.PPage;
using static Entities.Dtos.PPcom;

namespace Dashboard.Backend.BLL.Builders;

public class PageSnapshotBuilder : IPageSnapshotBuilder
{
    private readonly IPublishRepository        _publishRepository;
    private readonly IPageComponentRepository  _pageComponentRepository;
    private readonly IComponentRepository      _componentRepository;
    public PageSnapshotBuilder(IPublishRepository publishRepository, IPageComponentRepository pageComponentRepository, IComponentRepository componentRepository)
    {
        _publishRepository = publishRepository;
        _componentRepository = componentRepository;
        _pageComponentRepository = pageComponentRepository;
    }

    public async Task<PageSnapshotModel> BuildAsync(int pageId)
    {
        var pageResult = await _publishRepository.GetPageByIdAsync(pageId);

        // A failed lookup and a successful lookup with no data both stop the build here, before
        // anything else is loaded.
        if (!pageResult.Success || pageResult.Data == null)
        {
            throw new InvalidOperationException($"Sayfa bulunamadı id: {pageId}");
        }

        var page = pageResult.Data;

        // The page type is optional: it stays null when the page has no type id or when the type
        // lookup fails, and PageModel then receives null.
        PageType pageType = null;
        if (page.PAG_TypeID != null)
        {
            var pageTypeResult = await _publishRepository.GetPageTypeAsync(page.PAG_TypeID.Value);
            if (pageTypeResult.Success)
            {
                pageType = pageTypeResult.Data;
            }
        }

        var snapshot = new PageSnapshotModel
        {
            Page = new PageModel(page, pageType)
        };

        var containers = _publishRepository.GetRecursiveContainersAndComponents(pageId, null);
        // One context serves every component lookup below. The ToList calls force the lazy Select
        // to run now; a deferred projection would only run after this using scope had disposed the
        // context.
        using var context = new DashboardContext();
        snapshot.Containers = containers.Select(container =>
            MapContainer(container, pageId, context)).ToList();

        return snapshot;
    }
    /// <summary>
    /// Recursively copies a container DTO and its sub-containers. A null SubContainers list becomes
    /// an empty list, so leaves end with an empty list rather than null. Components are not taken
    /// from the DTO but queried for each container through BuildTopLevelPcoms.
    /// </summary>
    private PageSnapshotContainer MapContainer(ContainerDto container, int pageId, DashboardContext context)
    {
        return new PageSnapshotContainer
        {
            Id = container.Id,
            PageId = container.PageId,
            Order = container.Order,
            Name = container.Name,
            Slug = container.Slug,
            Status = container.Status,
            ParentID = container.ParentID,
            CSS = container.CSS,
            CreateDate = container.CreateDate,
            Pcoms = BuildTopLevelPcoms(pageId, container.Id, context),
            SubContainers = (container.SubContainers ?? new List<ContainerDto>())
                .Select(sub => MapContainer(sub, pageId, context)).ToList()
        };
    }
    /// <summary>
    /// Returns the page components placed directly in the given container of the given page,
    /// meaning those with no parent component, each with its nested children attached.
    /// </summary>
    private List<PcomModel> BuildTopLevelPcoms(int pageId, int containerId, DashboardContext context)
    {
        var topLevelPcoms = _pageComponentRepository.GetList(x =>
            x.PCOM_PageID == pageId &&
            x.PCOM_ContainerID == containerId &&
            x.PCOM_ParentID == null);

        var result = new List<PcomModel>();
        foreach (var pcom in topLevelPcoms)
        {
            var component = _componentRepository.Get(x => x.COM_ID == pcom.PCOM_ComponentID);
            // A page component whose component row is not found is dropped from the snapshot,
            // along with any children it has.
            if (component == null) continue;

            // Field-by-field copy of the queried row, with the resolved component attached and an
            // empty child list, so the children added below go onto this new object.
            var recursivePcom = new PageComponent {
                PCOM_ID = pcom.PCOM_ID,
                PCOM_ComponentID = pcom.PCOM_ComponentID,
                PCOM_CreateDate = pcom.PCOM_CreateDate,
                PCOM_Name = pcom.PCOM_Name,
                PCOM_Order = pcom.PCOM_Order,
                PCOM_PageID = pcom.PCOM_PageID,
                PCOM_ParentID = pcom.PCOM_ParentID,
                PCOM_Properties = pcom.PCOM_Properties,
                PCOM_Status = pcom.PCOM_Status,
                PCOM_Value = pcom.PCOM_Value,
                PCOM_ValueDate = pcom.PCOM_ValueDate,
                PCOM_ValueInt = pcom.PCOM_ValueInt,
                PCOM_ValueTag = pcom.PCOM_ValueTag,
                PCOM_ContainerID = pcom.PCOM_ContainerID,
                PComponent = component,
                subPcoms = new List<PageComponent>()
            };

            // The repository builds this page component's child tree using the shared context.
            // Only the returned tree's subPcoms are kept; a null child list leaves the copy's list
            // empty.
            var subTree = _publishRepository.GetRecursivePcom(pcom.PCOM_ID, recursivePcom, context);
            if (subTree.subPcoms != null)
                recursivePcom.subPcoms.AddRange(subTree.subPcoms);

            result.Add(new PcomModel(recursivePcom));
        }

        return result;
    }
}
