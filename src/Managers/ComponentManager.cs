/*
 * Manages a tree of components, where each row may point at a parent through COM_ParentID,
 * together with their placements on pages, which are PageComponent rows. It can create a single
 * component and mirror it into its parent's page placements, or create whole nested trees, one at
 * a time or in a batch. It also exports a subtree, edits a component and pushes a changed order
 * down to its placements, deletes a subtree with its placements, duplicates a subtree, and lists
 * children or the pages that use a component. Every public method returns a GenericResponse; the
 * add, edit, copy and delete paths also write an audit entry through ILogService, with the user ID
 * and the client IP taken from the HttpRequest.
 */
#nullable disable
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>
    /// Keeps no state beyond the injected services, so its public methods can be called in any
    /// order and do not depend on one another.
    /// </summary>
    public class ComponentManager : IComponentManager
    {
        /// <summary>
        /// Converts between Component entities and ComponentDto in both directions, for log
        /// snapshots, exports, single reads and list results.
        /// </summary>
        private readonly IMapper _mapper;

        private readonly ILogService _logService;
        /// <summary>
        /// Reads, inserts, updates and deletes component rows, and answers the sibling-level slug
        /// checks.
        /// </summary>
        private readonly IComponentService _componentService;
        /// <summary>
        /// Handles page placements, the per-page instances of a component that form their own
        /// parent/child tree through PCOM_ParentID.
        /// </summary>
        private readonly IPageComponentService _pageComponentService;
        /// <summary>
        /// Loads pages and builds each page's full URL for GetUsagePages.
        /// </summary>
        private readonly IPageService _pageService;

        public ComponentManager(IComponentService componentService, IPageComponentService pageComponentService, IMapper mapper, ILogService logService,
            IPageService pageService)
        {
            _componentService = componentService;
            _pageComponentService = pageComponentService;
            _mapper = mapper;
            _logService = logService;
            _pageService = pageService;
        }

        /// <summary>
        /// Collects the page IDs of the component's active placements (PCOM_Status &gt; 0), loads
        /// those pages, and returns them sorted by title. A component placed several times on one
        /// page yields one entry, because the IDs are deduplicated first. A null list from the
        /// service counts as empty.
        /// </summary>
        public GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId)
        {
            GenericResponse<List<ComponentUsagePageDto>> response = new GenericResponse<List<ComponentUsagePageDto>> { data = new List<ComponentUsagePageDto>() };

            // Bileşenin kullanıldığı benzersiz sayfa ID'leri
            var pageIds = (_pageComponentService.GetList(x => x.PCOM_ComponentID == componentId && x.PCOM_Status > 0).Data ?? new List<PageComponent>())
                .Select(x => x.PCOM_PageID)
                .Distinct()
                .ToList();

            // With no active placements the page query is skipped, and an empty list is returned
            // as a success.
            if (!pageIds.Any())
            {
                response.success = true;
                return response;
            }

            // Sayfaları çek
            var pages = _pageService.GetPageListWithPredicate(p => pageIds.Contains(p.PAG_ID)).Data ?? new List<Page>();

            // The url is the page service's full URL with a leading slash. A null page status
            // becomes 0 through GetValueOrDefault.
            response.data = pages.Select(p => new ComponentUsagePageDto
            {
                pageId = p.PAG_ID,
                title = p.PAG_Title,
                slug = p.PAG_Slug,
                url = "/" + _pageService.GetFullUrlForPage(p),
                status = p.PAG_Status.GetValueOrDefault(),
                lang = p.PAG_Lang
            }).OrderBy(x => x.title).ToList();

            response.success = true;
            return response;
        }

        public async Task<GenericResponse<object>> DeleteAsync(int componentID, int userid, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var getComponent = _componentService.GetById(componentID);
            if (!getComponent.Success)
            {
                response.success = false;
                response.message = "Component bulunamadı";
                return response;
            }
            else
            {
                // The snapshot is mapped before the delete, so the log keeps the component's
                // values after its row is gone.
                var componentForLog = _mapper.Map<Component, ComponentDto>(getComponent.Data);
                ComponentSil(getComponent.Data);

                _logService.AddLog(userid.ToString(), "COM_COMPONENT", "DELETE", componentID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Backend, GenericHelper.GetIPAddress(httpRequest), null, componentForLog);

                response.success = true;
            }
            return response;
        }

        /// <summary>
        /// Deletes depth first: all descendants go before the component itself, and each
        /// component's placements go before its own row. For A with child B the order is B's
        /// placements, B, A's placements, A. Placements are matched by component ID alone, whatever
        /// their status.
        /// </summary>
        private void ComponentSil(Component component)
        {
            var subComponents = _componentService.GetList(x => x.COM_ParentID == component.COM_ID).Data;
            if (subComponents != null && subComponents.Count() > 0)
            {
                foreach (var subcomponent in subComponents)
                {
                    ComponentSil(subcomponent);
                }
            }
            var pageComponents = _pageComponentService.GetList(t => t.PCOM_ComponentID == component.COM_ID).Data;
            
            if (pageComponents != null && pageComponents.Count()>0)
            {
                foreach (var pageComponent in pageComponents)
                {
                    _pageComponentService.Delete(pageComponent);
                }
            }
            _componentService.Delete(component);
            return;
        }

        /// <summary>
        /// Creates one component after a slug check among its siblings. If it has a parent, it also
        /// adds a placement under every existing placement of that parent, so it shows up on each
        /// page where the parent is placed.
        /// </summary>
        public GenericResponse<object> Create(ComponentViewModel viewModel, int userid, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            // A ParentId of 0 means root. It is turned into null before the slug check, so the
            // check compares against root rows, which are stored with a null parent.
            if (viewModel.ComponentDto.ParentId == 0)
                viewModel.ComponentDto.ParentId = null;

            // Slug uniqueness is checked among siblings: a child is checked under its parent, and
            // a root component among the other roots (stored with a null parent).
            if (viewModel.ComponentDto.ParentId != null)
            {
                if (_componentService.IsSlugExist(viewModel.ComponentDto.Slug, (int)viewModel.ComponentDto.ParentId).Data)
                {
                    response.message = "Slug baska bir sayfada kullaniliyor";
                    return response;
                }
            }
            else if (_componentService.IsSlugExist(viewModel.ComponentDto.Slug, null).Data)
            {
                response.message = "Slug baska bir sayfada kullaniliyor";
                return response;
            }

            var component = _mapper.Map<ComponentDto, Component>(viewModel.ComponentDto);
            component.COM_CreateDate = DateTime.Now;
            viewModel.ComponentDto.CreateDate = DateTime.Now;
            // The entity's properties object is serialised to JSON for storage. A null object
            // stores null.
            component.COM_Properties = component.properties != null ? JsonConvert.SerializeObject(component.properties) : null;
            if (component.COM_ParentID == 0)
                component.COM_ParentID = null;


            if (_componentService.Add(component).Success)
            {
                // component.COM_ID is read after Add, so this relies on Add having written the
                // generated key back onto the entity.
                if (component.COM_ParentID != null)
                {
                    // PCOM_ParentID points at the parent's placement. PCOM_MainPcomID points at
                    // that placement's own main placement, or at the placement itself when it is
                    // top-level. Parent placement 10 with a null main gives the child ParentID 10
                    // and MainPcomID 10. Parent placement 12 with main 10 gives ParentID 12 and
                    // MainPcomID 10.
                    var allPcomOfParents = _pageComponentService.GetList(t => t.PCOM_ComponentID == component.COM_ParentID).Data;
                    foreach (var pcomOfParent in allPcomOfParents)
                    {
                        PageComponent model = new PageComponent()
                        {
                            PCOM_ComponentID = component.COM_ID,
                            PCOM_CreateDate = DateTime.Now,
                            PCOM_Name = component.COM_Name,
                            PCOM_PageID = pcomOfParent.PCOM_PageID,
                            PCOM_Order = component.COM_Order,
                            PCOM_ParentID = pcomOfParent.PCOM_ID,
                            PCOM_MainPcomID = pcomOfParent.PCOM_MainPcomID != null ? pcomOfParent.PCOM_MainPcomID : pcomOfParent.PCOM_ID,
                            PCOM_Properties = component.COM_Properties,
                            PCOM_Status = 1,
                            PCOM_ContainerID = pcomOfParent.PCOM_ContainerID,
                        };
                        _pageComponentService.Add(model);
                    }
                }

                _logService.AddLog(userid.ToString(), "COM_COMPONENT", "ADD", component.COM_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Backend, GenericHelper.GetIPAddress(httpRequest), null, viewModel.ComponentDto);

                response.success = true;
                response.message = "Component oluşturuldu";

                return response;
            }

            response.message = "Component oluşturulamadı";

            return response;
        }

        /// <summary>
        /// Creates a component and all its nested SubComponents in a single call.
        /// The ComponentDto must have SubComponents populated (recursively) if children are needed.
        /// If SubComponents is null/empty, only the root component is created.
        /// </summary>
        public GenericResponse<object> CreateWithChildren(ComponentViewModel viewModel, int userid, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();

            // Check slug uniqueness at the root level
            if (viewModel.ComponentDto.ParentId != null)
            {
                // A ParentId of 0 reaches this check unchanged and is looked up as parent 0. The
                // stored parent becomes null only later, on the mapped entity.
                if (_componentService.IsSlugExist(viewModel.ComponentDto.Slug, (int)viewModel.ComponentDto.ParentId).Data)
                {
                    response.message = $"Slug '{viewModel.ComponentDto.Slug}' bu parent altında zaten kullanılıyor";
                    return response;
                }
            }
            else
            {
                if (_componentService.IsSlugExist(viewModel.ComponentDto.Slug, null).Data)
                {
                    response.message = $"Slug '{viewModel.ComponentDto.Slug}' başka bir bileşende kullanılıyor";
                    return response;
                }
            }

            // Separate children from the parent before mapping
            var children = viewModel.ComponentDto.SubComponents?.ToList() ?? new List<ComponentDto>();
            // SubComponents is emptied before mapping, so the root is mapped and inserted alone.
            // Its children are created below, once the root has an ID. The caller's DTO is left
            // holding an empty list.
            viewModel.ComponentDto.SubComponents = new List<ComponentDto>();

            var component = _mapper.Map<ComponentDto, Component>(viewModel.ComponentDto);
            component.COM_CreateDate = DateTime.Now;
            // A null ShowInList on the DTO is stored as false.
            component.COM_ShowInList = viewModel.ComponentDto.ShowInList ?? false;
            component.COM_Properties = component.properties != null ? JsonConvert.SerializeObject(component.properties) : null;
            if (component.COM_ParentID == 0)
                component.COM_ParentID = null;

            if (_componentService.Add(component).Success)
            {
                // The root is logged as soon as it is inserted, before any child is tried, so a
                // later child failure still leaves this log entry.
                _logService.AddLog(userid.ToString(), "COM_COMPONENT", "ADD", component.COM_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Backend, GenericHelper.GetIPAddress(httpRequest), null, viewModel.ComponentDto);

                // Recursively create children using the newly created component's ID
                foreach (var child in children)
                {
                    // Each child is pointed at the new root's ID, so its slug check and insert
                    // happen under that parent. The recursion goes depth first, so a child's whole
                    // subtree is created before its next sibling.
                    child.ParentId = component.COM_ID;
                    var childViewModel = new ComponentViewModel { ComponentDto = child };
                    var childResult = CreateWithChildren(childViewModel, userid, httpRequest);
                    // The method stops at the first failing descendant and passes on its message.
                    // The root and all earlier siblings stay inserted.
                    if (!childResult.success)
                    {
                        response.message = childResult.message;
                        return response;
                    }
                }

                response.success = true;
                response.message = "Component ve alt bileşenler oluşturuldu";
                // data carries the new root's ID, which CreateBatch reports back per entry.
                response.data = component.COM_ID;
                return response;
            }

            response.message = $"'{viewModel.ComponentDto.Slug}' component oluşturulamadı";
            return response;
        }

        /// <summary>
        /// Creates multiple components in a single call.
        /// SubComponents inside each entry are created recursively.
        /// Processing stops at the first entry that fails.
        /// Results are returned in the same order as the input list.
        /// </summary>
        public GenericResponse<List<object>> CreateBatch(List<ComponentDto> components, int userid, HttpRequest httpRequest)
        {
            // Runs CreateWithChildren on each entry in input order and adds one result object for
            // every entry tried, including the one that fails. With three inputs where the second
            // fails, two results come back and the first entry's tree stays created. An empty
            // input list returns success with a count of 0.
            GenericResponse<List<object>> response = new GenericResponse<List<object>>();
            response.data = new List<object>();

            foreach (var component in components)
            {

                
                var viewModel = new ComponentViewModel { ComponentDto = component };
                var result = CreateWithChildren(viewModel, userid, httpRequest);

                // TempParentId carries the entry's slug so the caller can match results to inputs.
                // CompId holds the new root ID only on success.
                response.data.Add(new
                {
                    TempParentId = component.Slug,
                    Success = result.success,
                    Message = result.message,
                    CompId = result.success ? result.data : null
                });

                if (!result.success)
                {
                    response.success = false;
                    response.message = $"'{component.Slug}' oluşturulurken hata: {result.message}";
                    return response;
                }

                
            }

            response.success = true;
            // Control reaches this line only if every entry succeeded, so the input count equals
            // the number of trees created.
            response.message = $"{components.Count} bileşen başarıyla oluşturuldu";
            return response;
        }

        /// <summary>
        /// Exports a component and all its children (recursively) as a nested ComponentDto tree.
        /// Strips out DB-specific IDs so the output can be re-imported via CreateWithChildren.
        /// </summary>
        public GenericResponse<ComponentDto> ExportWithChildren(int id)
        {
            GenericResponse<ComponentDto> response = new GenericResponse<ComponentDto>();

            var root = _componentService.GetById(id);
            if (!root.Success)
            {
                response.message = "Component bulunamadı";
                return response;
            }

            response.data = BuildExportDto(root.Data);
            response.success = true;
            return response;
        }

        /// <summary>
        /// Maps a component and its children recursively, ordered by COM_Order. At every level it
        /// sets Id to 0 and ParentId to null, so that CreateWithChildren assigns fresh keys and
        /// rebuilds the parent links from the nesting. A leaf gets an empty list, never null.
        /// </summary>
        private ComponentDto BuildExportDto(Component component)
        {
            var dto = _mapper.Map<Component, ComponentDto>(component);
            // Strip auto-increment PK
            dto.Id = 0;
            // Strip parent ref
            dto.ParentId = null;

            var children = _componentService.GetList(x => x.COM_ParentID == component.COM_ID).Data;
            if (children != null && children.Any())
            {
                dto.SubComponents = children.OrderBy(c => c.COM_Order).Select(BuildExportDto).ToList();
            }
            else
            {
                dto.SubComponents = new List<ComponentDto>();
            }

            return dto;
        }

        /// <summary>
        /// Overwrites a component's editable fields after a slug check that excludes the
        /// component's own ID. If the order changed, the new order is copied onto the component's
        /// nested placements.
        /// </summary>
        public GenericResponse<object> Edit(ComponentViewModel viewModel, int userid, HttpRequest httpRequest)
        {
            // Applies the same 0-to-null rule for ParentId as Create, so the slug check and the
            // stored parent treat 0 as root.
            if (viewModel.ComponentDto.ParentId == 0)
                viewModel.ComponentDto.ParentId = null;

            GenericResponse<object> response = new GenericResponse<object>();
            // Both branches below act on this one result, so the outcome does not depend on
            // whether the component has a parent.
            var isSlugExist = _componentService.IsSlugExistForUpdate(viewModel.ComponentDto.Slug, viewModel.ComponentDto.ParentId, viewModel.ComponentDto.Id);
            if (viewModel.ComponentDto.ParentId != null)
            {
                

                if (isSlugExist.Data)
                {
                    response.message = "Slug baska bir sayfada kullaniliyor";
                    return response;
                }
            }
            else if (isSlugExist.Data)
            {
                response.message = "Slug baska bir sayfada kullaniliyor";
                return response;
            }

            bool orderChanged = false;

            var getComponentFromDatabase = _componentService.GetById(viewModel.ComponentDto.Id);

            if (getComponentFromDatabase.Success)
            {
                // The old snapshot is taken before any field is overwritten, so the log entry can
                // show old and new values side by side.
                var oldComp = _mapper.Map<Component, ComponentDto>(getComponentFromDatabase.Data);

                getComponentFromDatabase.Data.COM_TypeID = viewModel.ComponentDto.TypeId;
                getComponentFromDatabase.Data.COM_Name = viewModel.ComponentDto.Name;
                getComponentFromDatabase.Data.COM_Status = viewModel.ComponentDto.Status;
                getComponentFromDatabase.Data.COM_ParentID = viewModel.ComponentDto.ParentId;
                getComponentFromDatabase.Data.COM_ShowInList = viewModel.ComponentDto.ShowInList;
                getComponentFromDatabase.Data.COM_Slug = viewModel.ComponentDto.Slug;
                // The order is compared before it is overwritten, because EditOldPcomOrder should
                // run only when it actually differs.
                if (viewModel.ComponentDto.Order != getComponentFromDatabase.Data.COM_Order)
                {
                    getComponentFromDatabase.Data.COM_Order = viewModel.ComponentDto.Order;
                    orderChanged = true;
                }
                // Properties are reserialised from the DTO, so a null Properties clears the stored
                // JSON.
                getComponentFromDatabase.Data.COM_Properties = viewModel.ComponentDto.Properties != null ? JsonConvert.SerializeObject(viewModel.ComponentDto.Properties) : null;

                var updateResult = _componentService.Update(getComponentFromDatabase.Data);

                var newComp = _mapper.Map<Component, ComponentDto>(getComponentFromDatabase.Data);

                if (orderChanged)
                {
                    // Runs before the update result is checked, so placements get the new order
                    // even when Update reports no success.
                    EditOldPcomOrder(getComponentFromDatabase.Data.COM_ID, getComponentFromDatabase.Data.COM_Order.Value);
                }

                // If the component is not found, or Update does not succeed, the response is
                // returned with no success flag and no message.
                if (updateResult.Success)
                {
                    _logService.AddLog(userid.ToString(), "COM_COMPONENT", "EDIT", getComponentFromDatabase.Data.COM_ID, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Backend, GenericHelper.GetIPAddress(httpRequest), oldComp, newComp);

                    response.success = true;
                    response.message = "Component güncellendi";
                }


            }

            return response;
        }

        /// <summary>
        /// Copies the component's new order onto each of its placements that has a parent
        /// placement. Top-level placements, with a null PCOM_ParentID, keep their own order. The
        /// whole placement list is loaded and then filtered in memory.
        /// </summary>
        void EditOldPcomOrder(int compID, int order)
        {
            var oldPcom = _pageComponentService.GetList(null).Data.Where(t => t.PCOM_ComponentID == compID && t.PCOM_ParentID != null).ToList();
            foreach (var item in oldPcom)
            {
                item.PCOM_Order = order;
                _pageComponentService.Update(item);
            }
        }

        /// <summary>
        /// Returns one component as a DTO and fills Properties from its stored JSON.
        /// </summary>
        public GenericResponse<ComponentDto> GetById(int id)
        {
            GenericResponse<ComponentDto> response = new GenericResponse<ComponentDto>();

            var component = _componentService.GetById(id);

            if (!component.Success)
            {
                response.message = "Component bulunamadı";
                return response;
            }

            var dto = _mapper.Map<Component, ComponentDto>(component.Data);
            // When COM_Properties is null or empty, Properties keeps whatever the mapper set.
            if (!string.IsNullOrEmpty(component.Data.COM_Properties))
            {
                dto.Properties = JsonConvert.DeserializeObject<PropertiesDto>(component.Data.COM_Properties);
            }
            response.data = dto;
            response.success = true;

            return response;
        }



        /// <summary>
        /// Duplicates the component and its whole subtree under the same parent. The log records
        /// the source component's values under the source ID, not the new copy.
        /// </summary>
        public GenericResponse<object> Copy(int componentId, int userid, HttpRequest httpRequest)
        {
            GenericResponse<object> response = new GenericResponse<object>();

            ComponentViewModel viewModel = new ComponentViewModel();

            var component = _componentService.GetById(componentId);

            if (!component.Success)
            {
                response.message = "Component bulunamadı";

                return response;
            }

            viewModel.Component = component.Data;

            var copyComponent = Duplicate(viewModel.Component, viewModel.Component.COM_ParentID);

            var resourceCompForLog = _mapper.Map<Component, ComponentDto>(viewModel.Component);

            if (copyComponent.success)
            {
                _logService.AddLog(userid.ToString(), "COM_COMPONENT", "COPY", componentId, true, Dashboard.Backend.DAL.Enums.Enums.LogType.Backend, GenericHelper.GetIPAddress(httpRequest), null, resourceCompForLog);

                response.success = true;
                response.message = "Component kopyalandı";
            }


            return response;
        }

        /// <summary>
        /// Inserts a copy of the item under parentid, then copies each of the item's children under
        /// the new copy. Only the top call (isParent true) appends "-copy" to the name and slug, so
        /// the copy differs from its source among the same siblings, while children keep their
        /// slugs under their new parent. Slug "hero" with a child "title" becomes "hero-copy" with
        /// a child "title". No page placements are created for the copies.
        /// </summary>
        private GenericResponse<object> Duplicate(Component item, int? parentid, bool isParent = true)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            ComponentViewModel viewModel = new ComponentViewModel();
            // The children are read from the source item, which is unaffected by inserting the
            // copy, so reading them here gives the same list either way.
            viewModel.Components = _componentService.GetList(x => x.COM_ParentID == item.COM_ID).Data?.ToList();

            #region add
            viewModel.Component = new Component();
            viewModel.Component.COM_CreateDate = DateTime.Now;
            viewModel.Component.COM_Name = isParent ? item.COM_Name + "-copy" : item.COM_Name;
            viewModel.Component.COM_Properties = item.COM_Properties;
            viewModel.Component.COM_Slug = isParent ? item.COM_Slug + "-copy" : item.COM_Slug;
            viewModel.Component.COM_ShowInList = item.COM_ShowInList;
            viewModel.Component.COM_Status = item.COM_Status;
            viewModel.Component.COM_TypeID = item.COM_TypeID;
            viewModel.Component.COM_ParentID = parentid;
            viewModel.Component.COM_Order = item.COM_Order;

            var addResult = _componentService.Add(viewModel.Component);

            if (viewModel.Component != null)
            {
                if (viewModel.Components?.Count() > 0)
                {
                    foreach (var childComponent in viewModel.Components)
                    {
                        Duplicate(childComponent, viewModel.Component.COM_ID, false);
                    }
                }
            }
            #endregion

            // Success reflects only this level's insert. The results of the child copies are not
            // checked.
            response.success = addResult.Success;

            return response;
        }

        /// <summary>
        /// A parentId of 0 selects root components, those with a null parent. When isOnlyActive is
        /// true, only status 1 is kept. The results are sorted by name.
        /// </summary>
        public GenericResponse<List<ComponentDto>> GetAll(int parentId, bool isOnlyActive)
        {
            GenericResponse<List<ComponentDto>> response = new GenericResponse<List<ComponentDto>>();

            ComponentViewModel viewModel = new ComponentViewModel();

            var getAllComponents = _componentService.GetList(t => (parentId == 0 ? t.COM_ParentID == null : t.COM_ParentID == parentId) && (isOnlyActive ? t.COM_Status == 1 : true));


            if (getAllComponents.Success)
            {
                if (getAllComponents.Data != null)
                {
                    viewModel.Components = getAllComponents.Data?.OrderBy(t => t.COM_Name).ToList();
                }
            }

            List<ComponentDto> model = _mapper.Map<List<Component>, List<ComponentDto>>(viewModel.Components);

            // success is set only when at least one component is found, so an empty result comes
            // back looking the same as a failed query.
            if (model.Any())
            {
                response.success = true;
                response.data = model;
            }

            return response;
        }


        
    }
}
