/*
 * Creates, renames, reorders and deletes the containers of a page, and builds a page's container
 * tree with its top-level components attached. Reads and writes go through the container and
 * page-component services, and each change is recorded through the log service with the user id
 * and the caller's IP address. Deletion works bottom-up: a container's components and their child
 * components go first, then its child containers recursively, then the container itself. The tree
 * is built in memory from one container query and one component query per page, grouping
 * containers by parent id and components by container id.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Factory;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Http;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Managers
{
    public class ContainerManager : IContainerManager
    {
        private readonly IContainerService _containerService;
        private readonly IPageComponentService _pageComponentService;
        private readonly IComponentService _componentService;
        private readonly IPageComponentFactory _pageComponentFactory;
        private readonly ILogService _logService;
        private readonly IVersionService _versionService;
        /// <summary>
        /// Dictionary keys cannot be null, so root containers (parent id null) are grouped under
        /// this key; no real container id may equal it.
        /// </summary>
        const int NoParentKey = -1; // Null parent için

        public ContainerManager(IContainerService containerService,
            ILogService logService,
            IPageComponentService pageComponentService,
            IPageComponentFactory pageComponentFactory,
            IComponentService componentService,
            IVersionService versionService)
        {
            _containerService = containerService;
            _logService = logService;
            _pageComponentService = pageComponentService;
            _pageComponentFactory = pageComponentFactory;
            _componentService = componentService;
            _versionService = versionService;
        }

        /// <summary>
        /// A ParentID of 0 is turned into null so the container is stored as a root; the slug is
        /// generated from the name.
        /// </summary>
        public GenericResponse<ContainerDto> Add(CreateContainerDto req, int userId, HttpRequest httpRequest)
        {
            var returnValue = new GenericResponse<ContainerDto>();

            //Parent id boşsa yada 0 geliyorsa root containerdır. Null kaydedilir
            if (req.ParentID == 0)
                req.ParentID = null;

            Container eklenecek = new Container()
            {
                CON_Status = req.Status,
                CON_Name = req.Name,
                CON_Slug = GenericHelper.CreatorSlug(req.Name),
                CON_Order = req.Order,
                CON_PageID = req.PageId,
                CON_ParentID = req.ParentID,
                CON_CSS = req.CSS,
                CON_CreateDate = DateTime.Now,
            };

            _containerService.Add(eklenecek);

            returnValue.data = new ContainerDto(eklenecek);
            returnValue.success = true;

            // The log entry records action ADD with no record id and no old value, and the new
            // entity as the new value.
            _logService.AddLog(
                userId.ToString(),
                "CON_CONTAINER",
                "ADD",
                null,
                true,
                LogType.AppLog,
                GenericHelper.GetIPAddress(httpRequest),
                null,
                eklenecek
            );


            return returnValue;
        }

        /// <summary>
        /// A missing container returns at once with a message and no log entry; otherwise the whole
        /// subtree is removed before the deletion is logged.
        /// </summary>
        public GenericResponse<object> Delete(int containerId, int userId, HttpRequest httpRequest)
        {
            var returnValue = new GenericResponse<object>();
            var container = _containerService.GetById(containerId);
            if(!container.Success)
            {
                returnValue.message = "Container bulunamadı";
                return returnValue;
            }
            deletecontainers(container.Data);

            //Log

            _logService.AddLog(
                userId.ToString(),
                "CON_CONTAINER",
                "DELETE",
                containerId,
                true,
                LogType.AppLog,
                GenericHelper.GetIPAddress(httpRequest),
                null,
                container
            );

            returnValue.success = true;

            return returnValue;
        }

        /// <summary>
        /// If the container is not found, the response comes back with success never set and no
        /// message.
        /// </summary>
        public async Task<GenericResponse<object>> Edit(UpdateContainerDto model, int userId, HttpRequest httpRequest)
        {
            var res = new GenericResponse<object>();

            var container = _containerService.GetById(model.Id);

            if (container.Success)
            {
                // The container with slug "default-container" accepts only the exact,
                // case-sensitive name "Default Container"; any other name is rejected before
                // anything changes.
                if(container.Data.CON_Slug == "default-container" && !model.Name.Equals("Default Container"))
                {
                    res.success = false;
                    res.message = "Default Container ismi değiştirilemez";
                    return res;
                }
                // A copy taken before the entity is changed below, so the log keeps the old name.
                var oldValue = new ContainerDto(container.Data);
                container.Data.CON_Name = model.Name;
                // The slug is regenerated from the new name, so each rename also changes the slug.
                container.Data.CON_Slug = GenericHelper.CreatorSlug(model.Name);
                container.Data.CON_CSS = model.CSS;
                _containerService.Update(container.Data); 
                try
                {
                    // A version snapshot of the page is taken after the update; if it throws, the
                    // error is logged as SNAPSHOT-ERROR and the edit still counts as successful.
                    await _versionService.CreateVersionAsync(1, container.Data.CON_PageID, 0, userId, null, null);
                }
                catch(Exception ex)
                {
                    _logService.AddLog(
                        userId.ToString(),
                        "VRS_VERSION",
                        "SNAPSHOT-ERROR",
                        model.Id,
                        false,
                        LogType.AppLog,
                        GenericHelper.GetIPAddress(httpRequest),
                        null,
                        new { ex.Message }
                    );
                }

                // Built after the changes, so the log pairs the old and new state of the
                // container.
                var veri = new ContainerDto(container.Data);

                _logService.AddLog(
                    userId.ToString(),
                    "CON_CONTAINER",
                    "EDIT-NAME",
                    model.Id,
                    true,
                    LogType.AppLog,
                    GenericHelper.GetIPAddress(httpRequest),
                    oldValue,
                    veri
                );

                res.success = true;
            }

            return res;
        }

        /// <summary>
        /// sayfaya ait containerler ve componentler
        /// </summary>
        /// <param name="pageId"></param>
        /// <returns></returns>
        public GenericResponse<List<ContainerDto>> GetPageContainerList(int pageId, bool showPassives)
        {
            // Data starts as an empty list, so a page without root containers returns an empty
            // list rather than null, with success left unset.
            var returnValue = new GenericResponse<List<ContainerDto>> { data = new() };

            // A null parent id makes the tree start from the page's root containers.
            var data = GetRecursiveContainersAndComponents(pageId,null, showPassives);

            if(data.Any())
            {
                returnValue.success = true;
                returnValue.data.AddRange(data);
            }

            return returnValue;
        }

        /// <summary>
        /// Only this container's order value changes; the orders of its siblings are not touched. A
        /// missing container leaves success unset.
        /// </summary>
        public GenericResponse<object> UpdateOrder(int containerId, int order, int userId, HttpRequest httpRequest)
        {
            var returnValue = new GenericResponse<object>();
            var container = _containerService.GetById(containerId);
            if(container.Success)
            {
                // A copy taken before the order is changed, so the log keeps the old order.
                var oldValue = new ContainerDto(container.Data);
                container.Data.CON_Order = order;
                _containerService.Update(container.Data);

                var veri = new ContainerDto(container.Data);
                _logService.AddLog(
                    userId.ToString(),
                    "CON_CONTAINER",
                    "EDIT-ORDER",
                    containerId,
                    true,
                    LogType.AppLog,
                    GenericHelper.GetIPAddress(httpRequest),
                    oldValue,
                    veri
                );

                returnValue.success = true;
            }
            return returnValue;
        }

        #region Helpers

        /// <summary>
        /// Reads all containers of the page in one call and groups them by parent, e.g. A (id 5,
        /// parent null) and B (id 7, parent 5) give {-1: [A], 5: [B]}. Only components with no
        /// parent component are loaded; the factory turns them into view objects, which are grouped
        /// by their container id.
        /// </summary>
        private List<ContainerDto>? GetRecursiveContainersAndComponents(int pageID, int? containerParentId, bool showpassives = false)
        {
            var allContainers = _containerService.GetList(x => x.CON_PageID == pageID);

            // Bellekte ağaç yapısı oluştur: ParentId -> Children
            var containersByParent = allContainers
                .GroupBy(x => x.CON_ParentID ?? NoParentKey)
                .ToDictionary(g => g.Key, g => g.ToList());

            // A null Data result falls back to an empty list so the grouping below still runs.
            var pagecomponents = _pageComponentService.GetList(x => x.PCOM_PageID == pageID && x.PCOM_ParentID == null)
                                .Data ?? new List<PageComponent>();

            // Componentleri container bazında grupla
            var componentListByContainer = _pageComponentFactory.CreateFromPcomList(pagecomponents,pageID, showpassives)
             .GroupBy(x => x.containerId)
             .ToDictionary(g => g.Key, g => g.ToList<object>());


            return BuildContainerTree(containerParentId, containersByParent, componentListByContainer, showpassives);
        }

        /// <summary>
        /// Builds the list of children for one parent id from the prepared dictionaries. Tracing
        /// the example: parent null maps to key -1 and yields [A]. A gets the components stored
        /// under 5 and the children of 5, which are [B]. B looks up key 7, finds nothing and gets
        /// an empty list. The recursion ends only if the parent links contain no cycle.
        /// </summary>
        private List<ContainerDto> BuildContainerTree(
            int? parentId,
            Dictionary<int, List<Container>> containersByParent,
            Dictionary<int, List<object>> componentsByContainer,
            bool showpassives)
        {
            // Both an absent key and an empty group yield an empty list, which becomes a leaf's
            // SubContainers.
            if (!containersByParent.TryGetValue(parentId ?? NoParentKey, out var containersOfThisParent) || !containersOfThisParent.Any())
                return new List<ContainerDto>();

            var list = new List<ContainerDto>();

            foreach (var container in containersOfThisParent)
            {
                // Containers with no components get an empty list instead of null.
                var dto = new ContainerDto(container)
                {
                    PageComponents = componentsByContainer.TryGetValue(container.CON_ID, out var comps) ? comps : new List<object>(),
                    SubContainers = BuildContainerTree(container.CON_ID, containersByParent, componentsByContainer, showpassives)
                };

                list.Add(dto);
            }

            return list;
        }
        /// <summary>
        /// Deletes a component depth-first: it loads the direct children that share its container,
        /// deletes each of them with their own children, and only then deletes the component
        /// itself.
        /// </summary>
        private void componentSil(PageComponent component)
        {
            // The projection fills only PCOM_ID and PCOM_ParentID, so the child objects passed on
            // to Delete carry just these two values.
            component.subPcoms = _pageComponentService
               .GetListWithType(
                 x => x.PCOM_ParentID == component.PCOM_ID && x.PCOM_ContainerID == component.PCOM_ContainerID,
               t => new PageComponent() { PCOM_ID = t.PCOM_ID, PCOM_ParentID = t.PCOM_ParentID }).Data;

            // Null or empty child lists end the recursion at this component.
            if (component.subPcoms != null)
                foreach (var subPcom in component.subPcoms)
                    componentSil(subPcom);

            _pageComponentService.Delete(component);
        }


        /// <summary>
        /// Clears the container's components first, then deletes each child container in descending
        /// id order, each with its own subtree. The container itself is removed last, after all of
        /// its descendants.
        /// </summary>
        private void deletecontainers(Container container)
        {
            DeleteComponentsOfContainer(container.CON_ID);

            //Alt containerleri bulur
            var containers = _containerService.GetList(x => x.CON_ParentID == container.CON_ID).ToList();

            // Only containers that have children enter the recursive branch; a leaf container goes
            // straight to its own deletion.
            if(containers != null && containers.Any())
            {
                //Eğer daha alt container varsa (subcontainers) en son containerden silmek için descending order uygulanır
                var ordered = containers.OrderByDescending(x => x.CON_ID);

                foreach (var item in ordered)
                {
                    deletecontainers(item);
                }
            }

            // Runs after all components and child containers are gone, so no child still points to
            // this container when it is deleted.
            _containerService.Delete(container);
        }

        /// <summary>
        /// Loads every component whose container id matches, with no parent filter, orders them by
        /// component id descending, and hands each to componentSil together with its descendants.
        /// </summary>
        private void DeleteComponentsOfContainer(int containerId)
        {
            var components = _pageComponentService.GetList(x => x.PCOM_ContainerID == containerId).Data;

            if(components != null)
            {
                //İçlerindeki componentleri siler
                var ordered = components.OrderByDescending(x => x.PCOM_ComponentID);
                foreach (var item in ordered)
                {
                    componentSil(item);
                }
            }

        }
        #endregion
    }
}
