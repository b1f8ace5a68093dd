/*
 * Builds dashboard view models (PageComponentModel trees) either from page-component rows or
 * directly from components. CreateFromPcomList loads one shared context per page: child rows
 * grouped by parent id and components keyed by id. It then recursively builds each top-level row,
 * so most lookups come from dictionaries. The single-row overload passes no context, so each level
 * queries the services directly. In both paths the component type slug becomes a
 * ComponentTypeKind, which decides the value columns and option items the model carries, and a
 * "ref_comp" component is replaced by a component resolved through the services.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.Interfaces.Factory;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using PropertyModel = Dashboard.Backend.BLL.DTO.Dashboard.ViewModel.PropertyModel;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.BLL.Factory
{
    /// <summary>
    /// Stateless apart from its injected services, so one instance can serve several builds;
    /// per-build caching lives only in PcomBuildContext.
    /// </summary>
    public class PageComponentFactory : IPageComponentFactory
    {
        private readonly IPageComponentService _pageComponentService;
        private readonly IComponentService _componentService;
        private readonly IPageTypeService _pageTypeService;
        private readonly IComponentTypeService _componentTypeService;
        private readonly IPageService _pageService;
        private readonly ILogger<PageComponentFactory> _logger;

        public PageComponentFactory(
            IPageComponentService pageComponentService,
            IComponentService componentService,
            IPageService pageService,
            ILogger<PageComponentFactory> logger,
            IComponentTypeService componentTypeService,
            IPageTypeService pageTypeService)
        {
            _pageComponentService = pageComponentService;
            _componentService = componentService;
            _pageService = pageService;
            _logger = logger;
            _componentTypeService = componentTypeService;
            _pageTypeService = pageTypeService;
        }

        /// <summary>
        /// Option entry for selectable items (pages, page types, checklist entries); Id is a string
        /// because page and page type ids are converted with ToString before being stored.
        /// </summary>
        public sealed class ItemListModel
        {
            public string Id { get; init; } = null!;
            public string Name { get; init; } = null!;
            public string? Description { get; init; }
            /// <summary>
            /// BuildItems never sets this property in its initializers, so every item produced in
            /// this class keeps the default true.
            /// </summary>
            public bool IsActive { get; init; } = true;

            public ItemListModel() { }

            public ItemListModel(string id, string name, string? description = null, bool isActive = true)
            {
                Id = id;
                Name = name;
                Description = description;
                IsActive = isActive;
            }

            /// <summary>
            /// For example an item with Id "5" and Name "Home" prints as "Home (5)".
            /// </summary>
            public override string ToString() => $"{Name} ({Id})";
        }

        // PCOM'dan VM üret
        public PageComponentModel CreateFromPcom(PageComponent pcom, bool includePassives)
        {
            // A null context makes every component, type and child lookup in the recursion go
            // straight to the services; a null pcom comes back as null.
            return CreateFromPcom(pcom, includePassives, ctx: null);
        }

        public List<PageComponentModel> CreateFromPcomList(List<PageComponent> topLevelPcoms, int pageId, bool includePassives)
        {
            // A null or empty list returns an empty result before any context query runs.
            if (topLevelPcoms == null || !topLevelPcoms.Any())
            {
                return new List<PageComponentModel>();
            }

            // Built once and passed through the whole recursion, so children and components of the
            // page are fetched in two batch queries instead of per node.
            var ctx = BuildContext(pageId, includePassives, topLevelPcoms);

            // PCOM_Order is nullable (it is coalesced to 0 later), and OrderBy places null orders
            // before any numbered ones.
            return topLevelPcoms
                .OrderBy(x => x.PCOM_Order)
                .Select(x =>
                {
                    // A failure in one top-level tree is logged and that tree is dropped, so the
                    // rest of the page still builds.
                    try
                    {
                        return CreateFromPcom(x, includePassives, ctx);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Top-level pcom build failed. PCOM_ID:{Id}", x.PCOM_ID);
                        return null;
                    }
                })
                .Where(x => x != null)
                .ToList();
        }

        /// <summary>
        /// Per-build lookup tables; ItemsCache is keyed "page:{pagetype}" for page lists and
        /// "pagetype" for the page type list, and it is filled lazily by BuildItems.
        /// </summary>
        private sealed class PcomBuildContext
        {
            public Dictionary<int, List<PageComponent>> ChildrenByParentId { get; init; } = new();
            public Dictionary<int, Component> ComponentsById { get; init; } = new();
            public Dictionary<string, IReadOnlyList<ItemListModel>> ItemsCache { get; } = new();
        }

        private PcomBuildContext BuildContext(int pageId, bool includePassives, List<PageComponent> topLevelPcoms)
        {
            // Takes every non-top-level row of the page in one query; when includePassives is
            // false only rows with status above zero are kept, matching the filter used in the
            // context-less path.
            var allChildRows = _pageComponentService.GetList(x =>
                    x.PCOM_PageID == pageId
                    && x.PCOM_ParentID != null
                    && (includePassives || x.PCOM_Status > 0)).Data
                ?? new List<PageComponent>();

            // Each parent's children are pre-sorted by order; for example rows under parent 7 with
            // orders 2 and 1 become ChildrenByParentId[7] = [order 1, order 2].
            var childrenByParentId = allChildRows
                .GroupBy(x => x.PCOM_ParentID!.Value)
                .ToDictionary(g => g.Key, g => g.OrderBy(x => x.PCOM_Order).ToList());

            // Component ids come from both child and top-level rows and are de-duplicated, so one
            // GetListByIds call covers every node in the tree.
            var componentIds = allChildRows
                .Select(x => x.PCOM_ComponentID)
                .Concat(topLevelPcoms.Select(x => x.PCOM_ComponentID))
                .Distinct()
                .ToList();

            // With no ids the service call is skipped and an empty dictionary is used.
            var componentsById = componentIds.Any()
                ? (_componentService.GetListByIds(componentIds).Data ?? new List<Component>()).ToDictionary(x => x.COM_ID)
                : new Dictionary<int, Component>();

            return new PcomBuildContext
            {
                ChildrenByParentId = childrenByParentId,
                ComponentsById = componentsById
            };
        }

        // Rekürsif. ctx null ise veriler doğrudan DB'den okunur
        private PageComponentModel? CreateFromPcom(PageComponent pcom, bool includePassives, PcomBuildContext? ctx)
        {
            // Recursion callers filter nulls out of their lists, so a null here simply drops that
            // node.
            if (pcom == null)
            {
                return null;
            }

            // Uses the already loaded navigation component first, then the context, and only then
            // a service query.
            var comDetail = pcom.PComponent ?? ResolveComponentDetail(pcom.PCOM_ComponentID, ctx);
            // The type also comes from the navigation property when present, otherwise it is
            // looked up by the component's COM_TypeID.
            var type = comDetail?.ComponentType ??
                       _componentTypeService.Get(x => x.CMT_ID == comDetail!.COM_TypeID).Data;
            // Writing the resolved component and type back onto the entity is needed because later
            // steps, such as typeSlug in the returned model, read pcom.PComponent.ComponentType
            // rather than the local variables.
            pcom.PComponent = comDetail!;
            if (pcom.PComponent != null)
                pcom.PComponent.ComponentType = type;

            var kind = ToKind(type?.CMT_Slug);

            // Properties are parsed from the component, not from the page-component row; the row's
            // own properties are read separately only for the heading level.
            var props = new PropertyModel(comDetail?.COM_Properties);

            // A reference component is redirected: the root component (no parent) with the same
            // slug is found, GetParentComponent is called with its id, and on success the row's
            // component id and PComponent are replaced.
            if (kind == ComponentTypeKind.RefComp)
            {
                var subcomRef = _componentService.GetByPredicate(t => t.COM_Slug == pcom.PComponent.COM_Slug && t.COM_ParentID == null);
                var subcomProp = _componentService.GetParentComponent(subcomRef.Data.COM_ID);
                if (subcomProp.Success)
                {
                    // This mutates the caller's PageComponent entity, so the row's
                    // PCOM_ComponentID and PComponent stay changed after the build.
                    pcom.PCOM_ComponentID = subcomProp.Data.COM_ParentID.Value;
                    pcom.PComponent = new()
                    {
                        ComponentType = subcomProp.Data.ComponentType,
                        COM_CreateDate = subcomProp.Data.COM_CreateDate,
                        COM_ID = subcomProp.Data.COM_ID,
                        COM_Name = subcomProp.Data.COM_Name,
                        COM_Order = subcomProp.Data.COM_Order,
                        COM_ParentID = subcomProp.Data.COM_ParentID,
                        COM_Properties = subcomProp.Data.COM_Properties,
                        COM_ShowInList = subcomProp.Data.COM_ShowInList,
                        COM_Slug = subcomProp.Data.COM_Slug,
                        COM_Status = subcomProp.Data.COM_Status,
                        COM_TypeID = subcomProp.Data.COM_TypeID,
                    };
                    // The copied object carries the service-returned type, but the type is fetched
                    // again by COM_TypeID before it is used.
                    pcom.PComponent.ComponentType = _componentTypeService.GetComponentType(pcom.PComponent.COM_TypeID);
                    // The row is built from the swapped component: its properties, kind, items, slug and name.
                    comDetail = pcom.PComponent;
                    kind = ToKind(comDetail.ComponentType?.CMT_Slug);
                    props = new PropertyModel(comDetail.COM_Properties);
                }
            }

            // Without a context, children are queried by parent id alone; with one, they come from
            // the page-wide grouping, and a parent with no entry gets an empty list.
            var childRows = ctx == null
                ? _pageComponentService.GetList(x =>
                        x.PCOM_ParentID == pcom.PCOM_ID
                        && (includePassives || x.PCOM_Status > 0)).Data?
                    .OrderBy(x => x.PCOM_Order).ToList()
                  ?? new List<PageComponent>()
                : (ctx.ChildrenByParentId.TryGetValue(pcom.PCOM_ID, out var cached) ? cached : new List<PageComponent>());

            // Each child recurses with the same context; a child that throws is logged and dropped
            // while its siblings still build.
            var children = childRows
                .Select(x =>
                {
                    try
                    {
                        return CreateFromPcom(x, includePassives, ctx);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Child build failed. PCOM_ID:{Id}", x.PCOM_ID);
                        return null;
                    }
                })
                .Where(x => x != null)
                .ToList();

            // The value columns are chosen by kind from the row's stored values; see
            // ComputeValuePack for the precedence.
            var (value, tag, date, valueInt) = ComputeValuePack(kind, pcom);
            // Passing the context lets repeated Page, MultiPage and PageType nodes in one build
            // share a single item query.
            var items = BuildItems(kind, props, ctx);

            // The heading level exists only when the row itself has properties; an empty or null
            // string yields null.
            var headingLevel = string.IsNullOrEmpty(pcom.PCOM_Properties)
                ? null
                : new PcomPropertiesModel(pcom.PCOM_Properties).headingLevel;

            // Nullable row fields are coalesced (order and containerId to 0), and componentName
            // falls back to the row name when no component was resolved.
            return new PageComponentModel
            {
                id = pcom.PCOM_ID,
                pageID = pcom.PCOM_PageID,
                componentID = pcom.PCOM_ComponentID,
                order = pcom.PCOM_Order ?? 0,
                parentID = pcom.PCOM_ParentID,
                containerId = pcom.PCOM_ContainerID ?? 0,
                name = pcom.PCOM_Name,
                status = pcom.PCOM_Status.ToString(),
                componentstatus = comDetail?.COM_Status.ToString() ?? string.Empty,
                showInList = comDetail?.COM_ShowInList ?? false,
                properties = props,
                type = kind,
                typeSlug = pcom.PComponent.ComponentType.CMT_Slug,
                slug = comDetail?.COM_Slug,
                headingLevel = headingLevel,
                componentName = comDetail?.COM_Name ?? pcom.PCOM_Name,
                value = value,
                valuetag = tag,
                valuedate = date,
                valueint = valueInt,
                item_list = items.ToList(),
                childComponents = children,
                anchorId = pcom.PCOM_AnchorId
            };
        }

        /// <summary>
        /// A context miss does not fail: the component is then read from the service by id, as in
        /// the context-less path.
        /// </summary>
        private Component? ResolveComponentDetail(int componentId, PcomBuildContext? ctx)
        {
            if (ctx != null && ctx.ComponentsById.TryGetValue(componentId, out var cached))
            {
                return cached;
            }

            return _componentService.GetById(componentId).Data;
        }

        // Component'ten VM üret
        public PageComponentModel CreateFromComponent(Component component, bool isFirstItem = true)
        {
            // Resolves a "ref_comp" component to its replacement and loads its children and
            // grandchildren from the service.
            var comp = ResolveComponent(component);

            // The page component linked to this component provides id, page id, status and heading
            // level; when none exists, those fields become 0, "0" or null.
            var pcom = _pageComponentService.GetByPcomComponentId(comp.COM_ID).Data;

            var type = ToKind(comp.ComponentType?.CMT_Slug);

            var props = new PropertyModel(comp.COM_Properties);
            // No context is passed here, so every Page, MultiPage or PageType node queries its
            // items anew.
            var items = BuildItems(type, props);

            // Each subcomponent is passed through ResolveComponent again, which reloads its own
            // children, so the recursion keeps following the component hierarchy downward.
            var childs = (comp.SubComponents ?? new List<Component>())
                .Select(sub => CreateFromComponent(sub, isFirstItem: false))
                .ToList();

            var headingLevel = string.IsNullOrEmpty(pcom?.PCOM_Properties)
                ? null
                : new PcomPropertiesModel(pcom.PCOM_Properties).headingLevel;

            // Both order and porder take COM_Order, defaulting to 0 when it is null.
            return new PageComponentModel
            {
                id = pcom?.PCOM_ID ?? 0,
                pageID = pcom?.PCOM_PageID ?? 0,
                componentID = comp.COM_ID,
                order = comp.COM_Order ?? 0,
                porder = comp.COM_Order ?? 0,
                name = comp.COM_Name,
                componentName = comp.COM_Name,
                status = (pcom?.PCOM_Status).GetValueOrDefault().ToString(),
                componentstatus = comp.COM_Status.GetValueOrDefault().ToString(),
                showInList = comp.COM_ShowInList.GetValueOrDefault(),
                properties = props,
                typeSlug = comp.ComponentType?.CMT_Slug,
                slug = comp.COM_Slug,
                headingLevel = headingLevel,
                type = type,
                item_list = items.ToList(),
                childComponents = childs
            };
        }

        /// <summary>
        /// Matching is exact and case-sensitive; a null or unlisted slug maps to Unknown, which
        /// gets the default value handling and no items.
        /// </summary>
        private static ComponentTypeKind ToKind(string? slug) => slug switch
        {
            "short_text"     => ComponentTypeKind.ShortText,
            "long_text"      => ComponentTypeKind.LongText,
            "html_text"      => ComponentTypeKind.HtmlText,
            "number"         => ComponentTypeKind.Number,
            "hour"           => ComponentTypeKind.Hour,
            "dropdown"       => ComponentTypeKind.Dropdown,
            "file"           => ComponentTypeKind.File,
            "file_video"     => ComponentTypeKind.FileVideo,
            "image"          => ComponentTypeKind.Image,
            "url"            => ComponentTypeKind.Url,
            "custom_data"    => ComponentTypeKind.CustomData,
            "bb_code"        => ComponentTypeKind.BBCode,
            "checklist"      => ComponentTypeKind.Checklist,
            "radiolist"     => ComponentTypeKind.RadioList,
            "page"           => ComponentTypeKind.Page,
            "multipage"      => ComponentTypeKind.MultiPage,
            "page_type" => ComponentTypeKind.PageType,
            "page_ref_comp" => ComponentTypeKind.PageRefComp,
            "ref_comp"      => ComponentTypeKind.RefComp,
            "json_content"      => ComponentTypeKind.JsonContent,
            "multiple_file"      => ComponentTypeKind.MultipleFile,
            _                => ComponentTypeKind.Unknown
        };

        /// <summary>
        /// When PCOM_Value is set, the kind picks which columns fill the tuple; otherwise the first
        /// non-null of date, int and tag is used, in that order. For example a Number row with
        /// PCOM_ValueInt 42 and PCOM_Value "x" yields ("42", "", null, 42).
        /// </summary>
        private static (string value, string? valuetag, DateTime? valuedate, int? valueint) ComputeValuePack(ComponentTypeKind kind, PageComponent pcom)
        {
            if (pcom.PCOM_Value != null)
            {
                switch (kind)
                {
                    // Dropdown keeps only the raw value; its options are not built by BuildItems.
                    case ComponentTypeKind.Dropdown:
                        return (
                            pcom.PCOM_Value!,   // pcom_value
                            "",      // pcom_valueTag boş
                            null,                     // date yok
                          null                        // int yok
                        );
                    // Only Image and File pass the stored tag through as valuetag; every other
                    // branch returns an empty tag.
                    case ComponentTypeKind.Image:
                    case ComponentTypeKind.File:
                        return (
                            pcom.PCOM_Value!,  // url / path
                            pcom.PCOM_ValueTag!,      // etiket (alt/title/caption)
                            null,
                            null
                        );

                    // The integer wins over the string value when both are present, and the string
                    // is used only when the integer is null.
                    case ComponentTypeKind.Number:
                    case ComponentTypeKind.PageRefComp: // Ref. Page gibi int döndüren komponentlerde
                        return (
                            pcom.PCOM_ValueInt?.ToString() ?? pcom.PCOM_Value!,
                            "",
                            null,
                            pcom.PCOM_ValueInt
                        );

                    // The date is rendered in year-month-day form; a null date gives an empty
                    // string even though PCOM_Value was set.
                    case ComponentTypeKind.Date:
                        return (
                            pcom.PCOM_ValueDate?.ToString("yyyy-MM-dd") ?? "",
                            "",
                            pcom.PCOM_ValueDate,
                            null
                        );
                    default:
                        return (
                            pcom.PCOM_Value!, // text, bb, html, custom json string
                            "",
                            null,
                            null
                        );
                }
            }
            // Fallback: PCOM_Value boşsa diğer alanlardan oku
            if (pcom.PCOM_ValueDate != null)
                return (
                    pcom.PCOM_ValueDate.Value.ToString("yyyy-MM-dd"),
                    "",
                    pcom.PCOM_ValueDate,
                    null
                );

            // An integer fallback fills both the string value and valueint, e.g. 7 becomes ("7",
            // "", null, 7).
            if (pcom.PCOM_ValueInt != null)
                return (
                    pcom.PCOM_ValueInt.Value.ToString(),
                    "",
                    null,
                    pcom.PCOM_ValueInt
                );

            // In the last fallback the tag is moved into value, and valuetag itself is left empty.
            if (pcom.PCOM_ValueTag != null)
                return (
                    pcom.PCOM_ValueTag!,
                    "",
                    null,
                    null
                );

            // A row with no stored value of any kind yields empty strings and nulls.
            return ("", "", null, null);
        }

        /// <summary>
        /// Produces option lists for Page, MultiPage, PageType and Checklist kinds; every other
        /// kind yields an empty list.
        /// </summary>
        private IReadOnlyList<ItemListModel> BuildItems(
            ComponentTypeKind type, PropertyModel props, PcomBuildContext? ctx = null)
        {
            if (type == ComponentTypeKind.Page || type == ComponentTypeKind.MultiPage)
            {
                // The key includes the page type filter, e.g. "page:3"; a null or empty pagetype
                // gives "page:", shared by all unfiltered page lists.
                var cacheKey = $"page:{props.pagetype}";
                if (ctx != null && ctx.ItemsCache.TryGetValue(cacheKey, out var cachedPages))
                {
                    return cachedPages;
                }

                // Only pages with status above zero are listed, filtered by the numeric page type
                // when one is set; each page is reduced to id and title.
                var pages = !string.IsNullOrEmpty(props.pagetype)
                    ? _pageService.GetPageListWithPredicate(t => t.PAG_Status > 0 && t.PAG_TypeID == int.Parse(props.pagetype!)).Data?.Select(t => new Page
                    {
                        PAG_ID = t.PAG_ID,
                        PAG_Title = t.PAG_Title
                    }).ToList()
                    : _pageService.GetPageListWithPredicate(t => t.PAG_Status > 0).Data?.Select(t => new Page
                    {
                        PAG_ID = t.PAG_ID,
                        PAG_Title = t.PAG_Title
                    }).ToList();

                // An empty or null result is stored as an empty array, so it is cached too and not
                // queried again in the same build.
                IReadOnlyList<ItemListModel> result = pages == null || !pages.Any()
                    ? Array.Empty<ItemListModel>()
                    : pages.Select(p => new ItemListModel
                    {
                        Id = p.PAG_ID.ToString(),
                        Name = p.PAG_Title
                    }).ToList();

                if (ctx != null)
                {
                    ctx.ItemsCache[cacheKey] = result;
                }

                return result;
            }

            if (type == ComponentTypeKind.PageType)
            {
                if (ctx != null && ctx.ItemsCache.TryGetValue("pagetype", out var cachedPageTypes))
                {
                    return cachedPageTypes;
                }

                // The async service call is waited on synchronously, because this builder and its
                // recursion are synchronous.
                var rawPageTypes = _pageTypeService.GetActivePageTypes().GetAwaiter().GetResult().Data;

                var pageTypes = rawPageTypes?.Select(t => new PageType
                {
                    PGT_ID = t.PGT_ID,
                    PGT_Name = t.PGT_Name
                }).ToList();

                // Page types map to items the same way pages do: the id becomes the Id string and
                // the name becomes Name.
                IReadOnlyList<ItemListModel> result = pageTypes == null || !pageTypes.Any()
                    ? Array.Empty<ItemListModel>()
                    : pageTypes.Select(p => new ItemListModel
                    {
                        Id = p.PGT_ID.ToString(),
                        Name = p.PGT_Name
                    }).ToList();

                if (ctx != null)
                {
                    ctx.ItemsCache["pagetype"] = result;
                }

                return result;
            }

            // Items come from the component's items property, with entries separated by commas and
            // id and name separated by '|'. For example "a|Apple,b|Banana" gives items (a, Apple)
            // and (b, Banana).
            if (type == ComponentTypeKind.Checklist)
            {
                if (string.IsNullOrWhiteSpace(props.items))
                    return Array.Empty<ItemListModel>();

                // A missing part becomes an empty string, so "x" alone yields Id "x" and Name "";
                // id and name are trimmed, and empty entries between commas are skipped.
                return props.items!
                            .Split(',', StringSplitOptions.RemoveEmptyEntries)
                            .Select(s => s.Split('|'))
                            .Select(parts => new ItemListModel
                            {
                                Id = parts.ElementAtOrDefault(0)?.Trim() ?? "",
                                Name = parts.ElementAtOrDefault(1)?.Trim() ?? ""
                            })
                            .ToList();
            }

            return Array.Empty<ItemListModel>();
        }

        /// <summary>
        /// Unlike the row path, this recognizes a reference by the raw slug string and takes the
        /// first child of the same-slug root component as the replacement.
        /// </summary>
        private Component ResolveComponent(Component comp)
        {
            var comNew = comp;
            List<Component> subcoms;
            if (comNew.ComponentType?.CMT_Slug == "ref_comp")
            {
                var subcomRef = _componentService.GetByPredicate(t => t.COM_Slug == comNew.COM_Slug && t.COM_ParentID == null);
                if (subcomRef != null)
                {
                    var subcomProp = _componentService.GetByPredicate(t => t.COM_ParentID == subcomRef.Data.COM_ID);
                    if (subcomProp.Success)
                    {
                        // The copy does not carry SubComponents, which are filled in below from
                        // the service.
                        comNew = new()
                        {
                            ComponentType = subcomProp.Data.ComponentType,
                            COM_CreateDate = subcomProp.Data.COM_CreateDate,
                            COM_ID = subcomProp.Data.COM_ID,
                            COM_Name = subcomProp.Data.COM_Name,
                            COM_Order = subcomProp.Data.COM_Order,
                            COM_ParentID = subcomProp.Data.COM_ParentID,
                            COM_Properties = subcomProp.Data.COM_Properties,
                            COM_ShowInList = subcomProp.Data.COM_ShowInList,
                            COM_Slug = subcomProp.Data.COM_Slug,
                            COM_Status = subcomProp.Data.COM_Status,
                            COM_TypeID = subcomProp.Data.COM_TypeID,
                        };
                    }
                }
            }

            // Children are loaded for the resolved component, so a replaced reference shows the
            // replacement's children rather than the original's.
            subcoms = _componentService.GetList(x => x.COM_ParentID == comNew.COM_ID).Data;
            if (subcoms.Any())
            {
                // Grandchildren cost one query per child; deeper levels are loaded when
                // CreateFromComponent recurses into each subcomponent.
                subcoms.ForEach(t =>
                {
                    t.SubComponents = _componentService.GetList(x => x.COM_ParentID == t.COM_ID).Data;
                });
                comNew.SubComponents = subcoms;

            }
            return comNew;
        }

    }
}
