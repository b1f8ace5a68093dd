/*
 * Reads the dashboard's content tables and builds publish packages. A package is a PACK_PACKAGE
 * row created with status 0 that holds a JSON snapshot of a page, menu, file, setting, page
 * component, container tree or sibling-page ordering. Most methods open their own DashboardContext
 * and wrap either the result or the exception message in a ServiceResult. UpdatePackagesRangeAsync
 * and the recursive helpers let exceptions propagate instead. AddPackageWithInputAsync dispatches
 * on the input type, and page and container requests flow through CreateRecursiveContainerPackage,
 * which walks containers via GetRecursiveContainersAndComponents and component subtrees via
 * GetRecursivePcom. Command and CommandAsync run a SqlScript's statements inside one transaction.
 */
using AutoMapper;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using File = Dashboard.Backend.DAL.Entity.File;
using static Entities.Dtos.PSetting;
using static Entities.Dtos.PPcom;
using static Entities.Dtos.PMenu;
using static Entities.Dtos.PPage;
using static Entities.Dtos.PFile;
using static Entities.Dtos.PPageOrder;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Globalization;

namespace Dashboard.Backend.BLL.Repositories
{
    /// <summary>
    /// Implements IPublishRepository. Direct table reads use a fresh DashboardContext, while the
    /// injected repositories serve lookups made while building packages.
    /// </summary>
    public class PublishRepository : IPublishRepository
    {
        /// <summary>
        /// Lists the top-level components of each container in CreateRecursiveContainerPackage.
        /// </summary>
        private readonly IPageComponentRepository _pageComponentRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the page type that is serialized together with a page in type-1 packages.
        /// </summary>
        private readonly IPageTypeRepository _pageTypeRepository;
        /// <summary>
        /// Supplies the target menu and the full menu list for type-2 packages.
        /// </summary>
        private readonly IMenuRepository _menuRepository;
        /// <summary>
        /// Resolves each step of a file's type chain for type-3 packages, one lookup per level.
        /// </summary>
        private readonly IFileTypeRepository _fileTypeRepository;
        /// <summary>
        /// Resolves component definitions for type-5 packages and for the components inside
        /// container packages.
        /// </summary>
        private readonly IComponentRepository _componentRepository;
        /// <summary>
        /// Queried per component inside CreateRecursiveContainerPackage.
        /// </summary>
        private readonly IComponentTypeRepository _componentTypeRepository;
        /// <summary>
        /// Source of the container rows that the recursive container walk turns into ContainerDto
        /// trees.
        /// </summary>
        private readonly IContainerRepository _containerRepository;

        public PublishRepository(
            IPageComponentRepository pageComponentRepository,
            IMapper mapper,
            IPageTypeRepository pageTypeRepository,
            IMenuRepository menuRepository,
            IFileTypeRepository fileTypeRepository,
            IComponentRepository componentRepository,
            IComponentTypeRepository componentTypeRepository,
            IContainerRepository containerRepository)
        {
            _pageComponentRepository = pageComponentRepository;
            _mapper = mapper;
            _pageTypeRepository = pageTypeRepository;
            _menuRepository = menuRepository;
            _fileTypeRepository = fileTypeRepository;
            _componentRepository = componentRepository;
            _componentTypeRepository = componentTypeRepository;
            _containerRepository = containerRepository;
        }

        /// <summary>
        /// Follows InnerException down to the innermost exception and returns its message. Wrappers
        /// such as EF Core's DbUpdateException therefore report the underlying database cause
        /// instead of their generic outer text.
        /// </summary>
        static string DescribeException(Exception ex)
        {
            var root = ex;
            while (root.InnerException != null)
                root = root.InnerException;
            return root.Message;
        }

        /// <summary>
        /// Runs the statements in list order on the context's connection, inside whatever
        /// transaction the caller opened. The first statement that throws stops the loop, so later
        /// statements never run and the caller's rollback undoes the earlier ones.
        /// </summary>
        private static void Execute(DashboardContext context, SqlScript script)
        {
            foreach (var statement in script.Statements)
            {
                context.Database.ExecuteSql(statement);
            }
        }

        /// <summary>
        /// Returns a Task, but every step here is synchronous and finishes before the task is
        /// handed back. A failure in any statement rolls back the whole script, and the innermost
        /// exception message becomes the Fail text.
        /// </summary>
        public async Task<ServiceResult<bool>> CommandAsync(SqlScript script)
        {
            var response = new ServiceResult<bool>();
            try
            {
                using DashboardContext db = new DashboardContext();
                // Opening the transaction before the first statement makes the script commit or
                // roll back as one unit.
                using var transaction = db.Database.BeginTransaction();
                try
                {
                    Execute(db, script);
                    db.SaveChanges();
                    // Commit happens only after every statement and the save have succeeded, so
                    // partial scripts never become durable.
                    transaction.Commit();
                    response = ServiceResult<bool>.Ok(true, Messages.Success);
                }
                catch (Exception ex)
                {
                    // Rollback discards the effects of statements that already ran before the
                    // failing one.
                    transaction.Rollback();
                    response = ServiceResult<bool>.Fail(DescribeException(ex), Messages.Error);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers failures before or around the transaction, such as
                // creating the context or beginning the transaction itself.
                response = ServiceResult<bool>.Fail(DescribeException(ex), Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Loads the entire MNU_MENU table without filtering. An empty table yields Ok with an
        /// empty list, not a failure.
        /// </summary>
        public async Task<ServiceResult<List<Menu>>> GetMenuListAsync()
        {
            var response = new ServiceResult<List<Menu>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Menu>>.Ok(await context.MNU_MENU.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Menu>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Loads every PAG_PAGE row. Entities come from a context that is disposed on return, so
        /// they are no longer tracked.
        /// </summary>
        public async Task<ServiceResult<List<Page>>> GetPageListAsync()
        {
            var response = new ServiceResult<List<Page>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Page>>.Ok(await context.PAG_PAGE.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Page>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// With a fresh context, FindAsync goes to the database by primary key. An unknown id
        /// produces a ContentNotFound failure rather than an exception or a null Ok.
        /// </summary>
        public async Task<ServiceResult<Page>> GetPageByIdAsync(int id)
        {
            var response = new ServiceResult<Page>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var page = await context.PAG_PAGE.FindAsync(id);

                    if (page == null)
                    {
                        response = ServiceResult<Page>.Fail("Sayfa bulunamadı", Messages.ContentNotFound);
                        return response;
                    }
                    response = ServiceResult<Page>.Ok(page, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Page>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Same lookup pattern as GetPageByIdAsync, applied to PGT_PAGE_TYPE by primary key.
        /// </summary>
        public async Task<ServiceResult<PageType>> GetPageTypeAsync(int id)
        {
            var response = new ServiceResult<PageType>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var type = await context.PGT_PAGE_TYPE.FindAsync(id);

                    if (type == null)
                    {
                        response = ServiceResult<PageType>.Fail("Sayfa tipi bulunamadı", Messages.ContentNotFound);
                        return response;
                    }
                    response = ServiceResult<PageType>.Ok(type, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<PageType>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Returns all component definitions, unfiltered and in database order.
        /// </summary>
        public async Task<ServiceResult<List<Component>>> GetComponentListAsync()
        {
            var response = new ServiceResult<List<Component>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Component>>.Ok(await context.COM_COMPONENT.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Component>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Builds the subtree rooted at id within one context through GetRecursivePcom. An unknown
        /// id gives Ok with an empty PageComponent rather than a failure.
        /// </summary>
        public async Task<ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id)
        {
            var response = new ServiceResult<PageComponent>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var pcom = new PageComponent();
                    pcom = GetRecursivePcom(id, pcom, context);
                    response = ServiceResult<PageComponent>.Ok(pcom, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<PageComponent>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Loads the row by primary key, attaches its component definition, then recurses
        /// depth-first into every row whose PCOM_ParentID equals id. The incoming pcom is replaced
        /// on the first step, so only id decides the result. Each node costs a key lookup, a
        /// definition lookup and one child query. Because Find returns an instance the context
        /// already tracks, repeated calls on the same context hand back the same objects.
        /// </summary>
        public PageComponent GetRecursivePcom(int id, PageComponent pcom, DashboardContext context)
        {
            pcom = context.PCOM_PAGE_COMPONENT.Find(id);

            if (pcom == null)
            {
                return new PageComponent();
            }

            // PComponent stays null when the definition row no longer exists.
            pcom.PComponent = context.COM_COMPONENT.Find(pcom.PCOM_ComponentID);

            // Children are matched on parent id alone, not on page or container. Leaves keep
            // subPcoms unassigned, so callers must treat a null list as having no children.
            var subList = context.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ParentID == id)?.ToList();
            if (subList != null && subList.Any())
            {
                pcom.subPcoms = new List<PageComponent> { };
                foreach (var sub in subList)
                {
                    // Each child's placeholder is discarded by the recursive call, which reloads
                    // the child by its PCOM_ID.
                    pcom.subPcoms.Add(GetRecursivePcom(sub.PCOM_ID, new PageComponent(), context));
                }
            }
            return pcom;
        }

        /// <summary>
        /// Runs synchronously inside the async signature. An unknown id gives Ok with an empty
        /// Container.
        /// </summary>
        public async Task<ServiceResult<Container>> GetPageContainerByIdAsync(int id)
        {
            var response = new ServiceResult<Container>();
            try
            {
                response = ServiceResult<Container>.Ok(GetRecursiveContainer(id, new Container()), Messages.Success);
            }
            catch (Exception ex)
            {
                response = ServiceResult<Container>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Opens a new DashboardContext at every level of the recursion, so each returned node
        /// comes from its own context, already disposed. Children are the containers whose
        /// CON_ParentID equals id, and leaves keep SubList unassigned.
        /// </summary>
        Container GetRecursiveContainer(int id, Container cont)
        {
            using (var context = new DashboardContext())
            {
                cont = context.CON_CONTAINER.Find(id);

                if (cont == null)
                {
                    return new Container();
                }
                var subContList = context.CON_CONTAINER.Where(x => x.CON_ParentID == id)?.ToList();
                if (subContList != null && subContList.Any())
                {
                    cont.SubList = new List<Container> { };
                    foreach (var sub in subContList)
                    {
                        cont.SubList.Add(GetRecursiveContainer(sub.CON_ID, new Container()));
                    }
                }
                return cont;
            }
        }

        /// <summary>
        /// Loads all definitions and all page components once and links them in memory, giving each
        /// item only its direct children. Deeper levels are still reachable because those children
        /// are the same instances. For example, with rows 1 (no parent), 2 (parent 1) and 3 (parent
        /// 2), item 1 lists [2], and that 2 is the object whose subPcoms is [3].
        /// </summary>
        public async Task<ServiceResult<List<PageComponent>>> GetPageComponentListAsync()
        {
            var response = new ServiceResult<List<PageComponent>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var comps = await context.COM_COMPONENT.ToListAsync();
                    var pcoms = await context.PCOM_PAGE_COMPONENT.ToListAsync();
                    foreach (var item in pcoms)
                    {
                        item.subPcoms = new List<PageComponent>();
                        item.subPcoms = pcoms.Where(x => x.PCOM_ParentID == item.PCOM_ID).ToList();
                        // A missing definition becomes an empty Component, so PComponent is never
                        // null in this list.
                        item.PComponent = comps.FirstOrDefault(x => x.COM_ID == item.PCOM_ComponentID) ?? new Component();
                    }
                    response = ServiceResult<List<PageComponent>>.Ok(pcoms, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<PageComponent>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Returns every FL_FILE row, unfiltered.
        /// </summary>
        public async Task<ServiceResult<List<File>>> GetFileListAsync()
        {
            var response = new ServiceResult<List<File>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<File>>.Ok(await context.FL_FILE.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<File>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Returns every file type, including both parent and child types.
        /// </summary>
        public async Task<ServiceResult<List<FileType>>> GetFileTypeListAsync()
        {
            var response = new ServiceResult<List<FileType>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<FileType>>.Ok(await context.FLT_FILETYPE.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<FileType>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Returns every SET_SETTING row regardless of status.
        /// </summary>
        public async Task<ServiceResult<List<Setting>>> GetSettingListAsync()
        {
            var response = new ServiceResult<List<Setting>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Setting>>.Ok(await context.SET_SETTING.ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Setting>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Matches status exactly and orders newest first by PACK_ID. No matching packages gives Ok
        /// with an empty list.
        /// </summary>
        public async Task<ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status)
        {
            var response = new ServiceResult<List<Package>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Package>>.Ok(await context.PACK_PACKAGE.Where(x => x.PACK_Status == status).OrderByDescending(d => d.PACK_ID).ToListAsync(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Package>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        public async Task<ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(int status, IEnumerable<int> pageIds)
        {
            var response = new ServiceResult<List<Package>>();
            try
            {
                // The id set is materialized once so the query can test membership against a fixed
                // list. An empty pageIds matches nothing and returns an empty list.
                var ids = pageIds.ToList();
                using (var context = new DashboardContext())
                {
                    // Packages without a page id are excluded before the membership test.
                    response = ServiceResult<List<Package>>.Ok(
                        await context.PACK_PACKAGE
                            .Where(x => x.PACK_Status == status
                                        && x.PACK_PageID.HasValue
                                        && ids.Contains(x.PACK_PageID.Value))
                            .OrderByDescending(d => d.PACK_ID)
                            .ToListAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Package>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Keeps status-1 packages for the requested pages and, per page, only the one with the
        /// highest PACK_ID. For example, page 5 with packages 10 and 14 plus page 6 with package 12
        /// yields 14 and 12. No ordering is applied, so the order of the pages in the result is
        /// whatever the database returns.
        /// </summary>
        public async Task<ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds)
        {
            var response = new ServiceResult<List<Package>>();
            try
            {
                var ids = pageIds.ToList();
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Package>>.Ok(
                        await context.PACK_PACKAGE
                            .Where(x => x.PACK_Status == 1
                                        && x.PACK_PageID.HasValue
                                        && ids.Contains(x.PACK_PageID.Value))
                            .GroupBy(x => x.PACK_PageID)
                            .Select(g => g.OrderByDescending(x => x.PACK_ID).First())
                            .ToListAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Package>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Attaches each package as Modified, so every column of every row is written, including
        /// values the caller left at their defaults. Keys must match existing rows. All updates go
        /// out in one SaveChangesAsync call, and exceptions are not caught here.
        /// </summary>
        public async Task UpdatePackagesRangeAsync(IEnumerable<Package> packages)
        {
            using (var context = new DashboardContext())
            {
                foreach (var pack in packages)
                {
                    context.Entry(pack).State = EntityState.Modified;
                }
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Copies the caller's fields into a new entity rather than adding the argument itself.
        /// Creation time (local DateTime.Now) and status 0 are therefore set here, whatever the
        /// caller passed. The returned object carries the PACK_ID assigned on save.
        /// </summary>
        public async Task<ServiceResult<Package>> AddPackageAsync(Package package)
        {
            var response = new ServiceResult<Package>();
            try
            {
                var newPack = new Package
                {
                    PACK_UserID = package.PACK_UserID,
                    PACK_CreateDate = DateTime.Now,
                    PACK_Status = 0,

                    PACK_Type = package.PACK_Type,
                    PACK_SettingID = package.PACK_SettingID,
                    PACK_PageID = package.PACK_PageID,
                    PACK_ContainerID = package.PACK_ContainerID,
                    PACK_FileID = package.PACK_FileID,
                    PACK_MenuID = package.PACK_MenuID,

                    PACK_Object = package.PACK_Object,
                    PACK_PcomID = package.PACK_PcomID,
                    PACK_Note = package.PACK_Note
                };
                using (var db = new DashboardContext())
                {
                    db.PACK_PACKAGE.Add(newPack);
                    await db.SaveChangesAsync();

                    response = ServiceResult<Package>.Ok(newPack, Messages.Added);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Creates packages according to input.type: 1 page (plus its containers and components
        /// unless onlyPage), 2 menu, 3 file, 4 setting, 5 page component with subtree, 6 container
        /// subtree, 7 ordering of sibling pages. A missing target returns ContentNotFound before
        /// anything is saved. Saves are separate calls, so a failure partway keeps the packages
        /// already written.
        /// </summary>
        public async Task<ServiceResult<object>> AddPackageWithInputAsync(AddInput input, int userId)
        {
            var response = new ServiceResult<object>();
            // Replacing a null note here gives every package below, including those created
            // through CreateRecursiveContainerPackage, a non-null PACK_Note.
            if (input.note == null)
                input.note = string.Empty;
            // Base package shared by the branches. Each branch sets the target id and PACK_Object
            // before adding it, except type 6, which never adds this one.
            var package = new Package
            {
                PACK_CreateDate = DateTime.Now,
                PACK_Note = input.note,
                PACK_Status = 0,
                PACK_Type = input.type,
                PACK_UserID = userId
            };

            try
            {
                using (var db = new DashboardContext())
                {
                    if (input.type == 1)
                    {
                        package.PACK_PageID = input.id;

                        // The page is read through this context, while its type comes from the
                        // injected repository.
                        var pageData = db.PAG_PAGE.FirstOrDefault(t => t.PAG_ID == input.id);
                        if (pageData == null)
                        {
                            response = ServiceResult<object>.Fail("Sayfa bulunamadı id: " + input.id, Messages.ContentNotFound);
                            return response;
                        }

                        var pageType = this._pageTypeRepository.Get(x => x.PGT_ID == pageData.PAG_TypeID);

                        package.PACK_Object = JsonConvert.SerializeObject(new Entities.Dtos.PPage.PageModel(pageData, pageType));
                        db.PACK_PACKAGE.Add(package);
                        // Saving first assigns the page package its PACK_ID, which is then
                        // reported alongside the container package ids.
                        await db.SaveChangesAsync();
                        if (input.onlyPage)
                        {
                            response = ServiceResult<object>.Ok("Sayfa bilgileri onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                        }
                        else
                        {
                            // With no containerParentId, the walk starts at the page's root
                            // containers, those with a null parent.
                            var containerPackIds = CreateRecursiveContainerPackage(input, userId, db);
                            containerPackIds.Add(package.PACK_ID.ToString());
                            // The ids are sorted as strings, so 9, 10 and 12 come out as 10,12,9.
                            containerPackIds = containerPackIds.OrderBy(x => x).ToList();
                            var all = string.Join(",", containerPackIds);
                            response = ServiceResult<object>.Ok("Onaya gönderildi, paket numaraları: " + all, Messages.Success);
                        }
                    }
                    else if (input.type == 2)
                    {
                        package.PACK_MenuID = input.id;

                        // The menu comes through the repository rather than through this context.
                        var menuData = this._menuRepository.Get(x => x.MNU_ID == input.id);
                        if (menuData == null)
                        {
                            response = ServiceResult<object>.Fail("Menü bulunamadı (id: " + input.id + ")", Messages.ContentNotFound);
                            return response;
                        }

                        // The full list returned by GetList(null) is serialized together with the
                        // target menu in one snapshot.
                        var menuList = this._menuRepository.GetList(null).ToList();
                        package.PACK_Object = JsonConvert.SerializeObject(new Entities.Dtos.PMenu.MenuModel(menuData, menuList));
                        db.PACK_PACKAGE.Add(package);
                        await db.SaveChangesAsync();
                        response = ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                    }
                    else if (input.type == 3)
                    {
                        package.PACK_FileID = input.id;

                        var fileData = db.FL_FILE.FirstOrDefault(t => t.FL_ID == input.id);
                        if (fileData == null)
                        {
                            response = ServiceResult<object>.Fail("Dosya bulunamadı (id: " + input.id + ")", Messages.ContentNotFound);
                            return response;
                        }

                        // Walks from the file's type up through FLT_ParentID, then reverses the
                        // list so the chain reads root first. For example, type 7 with parent 3,
                        // whose parent is null, collects [7,3] and stores [3,7]. A type that
                        // cannot be found ends the walk with the part already collected.
                        var typeChain = new List<Entities.Dtos.PFile.FileTypeModel>();
                        int? currentTypeId = fileData.FL_TypeID;
                        while (currentTypeId.HasValue)
                        {
                            var type = this._fileTypeRepository.Get(x => x.FLT_ID == currentTypeId);
                            if (type == null)
                                break;
                            typeChain.Add(new Entities.Dtos.PFile.FileTypeModel { id = type.FLT_ID, name = type.FLT_Name, parentid = type.FLT_ParentID });
                            currentTypeId = type.FLT_ParentID;
                        }
                        typeChain.Reverse();
        
                        // The date is formatted with the invariant culture, so the snapshot text
                        // does not depend on the server's culture settings.
                        var fileDetail = new Entities.Dtos.PFile.FileModel
                        {
                            date = fileData.FL_Date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                            id = fileData.FL_ID,
                            link = fileData.FL_Link,
                            name = fileData.FL_Name,
                            slug = fileData.FL_Slug,
                            status = fileData.FL_Status,
                            typeChain = typeChain
                        };

                        package.PACK_Object = JsonConvert.SerializeObject(fileDetail);
                        db.PACK_PACKAGE.Add(package);
                        await db.SaveChangesAsync();
                        response = ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                    }
                    else if (input.type == 4)
                    {
                        package.PACK_SettingID = input.id;

                        // Setting packages store a flat copy of the setting row, including its
                        // parent id.
                        var settingData = db.SET_SETTING.FirstOrDefault(t => t.SET_ID == input.id);
                        if (settingData == null)
                        {
                            response = ServiceResult<object>.Fail("Ayar bulunamadı (id: " + input.id + ")", Messages.ContentNotFound);
                            return response;
                        }

                        package.PACK_Object = JsonConvert.SerializeObject(new SettingModel
                        {
                            id = settingData.SET_ID,
                            name = settingData.SET_Name,
                            status = settingData.SET_Status,
                            type = settingData.SET_Type,
                            value = settingData.SET_Value,
                            parentId = settingData.SET_ParentID
                        });
                        db.PACK_PACKAGE.Add(package);
                        await db.SaveChangesAsync();
                        response = ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                    }
                    else if (input.type == 5)
                    {
                        package.PACK_PcomID = input.id;

                        // Read untracked, so the Find in GetRecursivePcom loads its own instance and
                        // the children are added to this one once.
                        var pcomData = db.PCOM_PAGE_COMPONENT.AsNoTracking().FirstOrDefault(t => t.PCOM_ID == input.id);
                        // The lookup is untracked, so pcomData is not the instance that
                        // GetRecursivePcom later loads through Find.
                        if (pcomData == null)
                        {
                            response = ServiceResult<object>.Fail("Sayfadaki bileşen bulunamadı (id: " + input.id + ")", Messages.ContentNotFound);
                            return response;
                        }

                        // Sayfa onayda olmayan bir bileşen paketlenemez.
                        var pageHasPackage = db.PACK_PACKAGE.Any(x => x.PACK_Type == 1
                                            && x.PACK_PageID == pcomData.PCOM_PageID
                                            && x.PACK_Status != -1);
                        // Any type-1 package for the component's page with a status other than -1
                        // satisfies this check, however old it is.
                        if (!pageHasPackage)
                        {
                            response = ServiceResult<object>.Fail(Messages.PublishPageNotPackaged, Messages.Error);
                            return response;
                        }
                        package.PACK_PageID = pcomData.PCOM_PageID;

                        // The definition comes through the repository and is copied field by field
                        // into a new Component, so the snapshot carries exactly these columns.
                        var componentDef = this._componentRepository.Get(x => x.COM_ID == pcomData.PCOM_ComponentID);
                        if (componentDef == null)
                        {
                            response = ServiceResult<object>.Fail("Bileşenin bağlı olduğu bileşen tanımı silinmiş veya bulunamadı (bileşen: " + pcomData.PCOM_Name + ", tanım id: " + pcomData.PCOM_ComponentID + ")", Messages.ContentNotFound);
                            return response;
                        }

                        pcomData.PComponent = new Component
                        {
                            COM_ID = componentDef.COM_ID,
                            COM_CreateDate = componentDef.COM_CreateDate,
                            COM_Name = componentDef.COM_Name,
                            COM_Order = componentDef.COM_Order,
                            COM_ParentID = componentDef.COM_ParentID,
                            COM_Properties = componentDef.COM_Properties,
                            COM_ShowInList = componentDef.COM_ShowInList,
                            COM_Slug = componentDef.COM_Slug,
                            COM_Status = componentDef.COM_Status,
                            COM_TypeID = componentDef.COM_TypeID
                        };

                        // PComponent was just assigned, so this block runs whenever the definition
                        // exists.
                        if (pcomData.PComponent != null)
                        {
                            pcomData.subPcoms = new List<PageComponent>();
                            // GetRecursivePcom loads the tracked copy of the same row with its
                            // whole subtree. Only that copy's children are moved onto pcomData,
                            // and a leaf's null list becomes empty.
                            var pcom = GetRecursivePcom(pcomData.PCOM_ID, pcomData, db);
                            pcomData.subPcoms.AddRange(pcom.subPcoms ?? new List<PageComponent>());
                        }

                        package.PACK_Object = JsonConvert.SerializeObject(new PcomModel(pcomData));
                        db.PACK_PACKAGE.Add(package);
                        await db.SaveChangesAsync();
                        response = ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                    }
                    else if (input.type == 6)
                    {
                        // A container request packages only this container and its descendants. No
                        // page package is created, and the base package is never saved.
                        var containerData = db.CON_CONTAINER.FirstOrDefault(t => t.CON_ID == input.id);
                        if (containerData == null)
                        {
                            response = ServiceResult<object>.Fail("Container bulunamadı", Messages.ContentNotFound);
                            return response;
                        }

                        // The request is recast as a page request carrying containerId, which
                        // makes CreateRecursiveContainerPackage start from this single container.
                        var newInput = new AddInput
                        {
                            id = containerData.CON_PageID,
                            note = input.note,
                            type = 1,
                            containerId = containerData.CON_ID
                        };
                        var containerPackIds = CreateRecursiveContainerPackage(newInput, userId, db, containerData.CON_ParentID, true);
                        containerPackIds = containerPackIds.OrderBy(x => x).ToList();
                        var all = string.Join(",", containerPackIds);

                        response = ServiceResult<object>.Ok("Onaya gönderildi, paket numaraları: " + all, Messages.Success);
                    }
                    else if (input.type == 7)
                    {
                        // A non-positive id selects root-level pages (PAG_ParentID null). For
                        // example, id 0 orders the root pages and id 12 orders page 12's children.
                        int? parentId = input.id > 0 ? input.id : (int?)null;

                        string parentTitle = "Kök sayfalar";
                        if (parentId.HasValue)
                        {
                            var parentPage = db.PAG_PAGE.FirstOrDefault(t => t.PAG_ID == parentId.Value);
                            if (parentPage == null)
                            {
                                response = ServiceResult<object>.Fail("Üst sayfa bulunamadı (id: " + input.id + ")", Messages.ContentNotFound);
                                return response;
                            }
                            parentTitle = parentPage.PAG_Title;
                        }

                        // Only three columns are read, then sorted in memory by PAG_Order and,
                        // among equal orders, by highest id first. A null order sorts before any
                        // number and is stored as 0. For example, (4, order 2), (9, order 1) and
                        // (7, order 1) give 9, 7, 4.
                        var all = db.PAG_PAGE
                            .Where(t => t.PAG_ParentID == parentId)
                            .Select(t => new { t.PAG_ID, t.PAG_Order, t.PAG_Title })
                            .ToList()
                            .OrderBy(t => t.PAG_Order)
                            .ThenByDescending(t => t.PAG_ID)
                            .Select(t => new PageOrderItem { id = t.PAG_ID, order = t.PAG_Order ?? 0, title = t.PAG_Title })
                            .ToList();

                        // An empty level is refused instead of producing an empty ordering
                        // package.
                        if (!all.Any())
                        {
                            response = ServiceResult<object>.Fail("Bu seviyede sıralanacak sayfa yok.", Messages.ContentNotFound);
                            return response;
                        }

                        var model = new PageOrderModel
                        {
                            parentId = parentId,
                            parentTitle = parentTitle,
                            items = all
                        };

                        package.PACK_Object = JsonConvert.SerializeObject(model);
                        db.PACK_PACKAGE.Add(package);
                        await db.SaveChangesAsync();
                        response = ServiceResult<object>.Ok("Sıralama onaya gönderildi, paket no: " + package.PACK_ID, Messages.Success);
                    }
                    else
                    {
                        // An unknown type saves nothing, because the base package is never added.
                        response = ServiceResult<object>.Fail("Geçersiz paket tipi", Messages.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // The message names the exception type and the innermost cause, so a failed save
                // reports the database's own reason.
                response = ServiceResult<object>.Fail("Paket oluşturulamadı (" + ex.GetType().Name + "): " + DescribeException(ex), Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Returns the page's containers whose parent is containerParentId (null means root), each
        /// with SubContainers filled by depth-first recursion. Leaves get an empty list, not null.
        /// Only containers are loaded here, not components.
        /// </summary>
        public List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false)
        {
            var containers = new List<ContainerDto> { };
            // Comparing CON_ParentID with a null containerParentId matches the containers that
            // have no parent.
            var subContainers = _containerRepository.GetList(x => x.CON_PageID == pageId && x.CON_ParentID == containerParentId)?.Select(x => new ContainerDto
            {
                Id = x.CON_ID,
                CreateDate = x.CON_CreateDate,
                CSS = x.CON_CSS,
                Name = x.CON_Name,
                Order = x.CON_Order,
                PageId = x.CON_PageID,
                ParentID = x.CON_ParentID,
                Status = x.CON_Status,
                Slug = x.CON_Slug
            })?.ToList();

            if (subContainers.Any())
            {
                containers.AddRange(subContainers);
                foreach (var subContainer in subContainers)
                {
                    subContainer.SubContainers = GetRecursiveContainersAndComponents(pageId, subContainer.Id, showPassives);
                }
                return containers;
            }
            return containers;
        }

        /// <summary>
        /// Starts from the single container with containerId on the given page, since CON_ID is the
        /// key used by Find elsewhere. The result is a one-item list with its full subtree, or an
        /// empty list when that container is not on this page.
        /// </summary>
        public List<ContainerDto> GetRecursiveContainersAndComponentsByContainerId(int pageId, int containerId, bool showPassives = false)
        {
            var containers = new List<ContainerDto> { };
            var subContainers = _containerRepository.GetList(x => x.CON_PageID == pageId && x.CON_ID == containerId)?.Select(x => new ContainerDto
            {
                Id = x.CON_ID,
                CreateDate = x.CON_CreateDate,
                CSS = x.CON_CSS,
                Name = x.CON_Name,
                Order = x.CON_Order,
                PageId = x.CON_PageID,
                ParentID = x.CON_ParentID,
                Status = x.CON_Status,
                Slug = x.CON_Slug
            })?.ToList();

            if (subContainers.Any())
            {
                containers.AddRange(subContainers);
                foreach (var subContainer in subContainers)
                {
                    subContainer.SubContainers = GetRecursiveContainersAndComponents(pageId, subContainer.Id, showPassives);
                }
                return containers;
            }
            return containers;
        }

        /// <summary>
        /// For each container at the selected level, saves a type-6 package, then a type-5 package
        /// per top-level component, then recurses one level down. Ids are returned in creation
        /// order. For example, container A with components x and y and child B holding z yields A,
        /// x, y, B, z. Each SaveChanges call runs immediately so the new PACK_ID is known.
        /// </summary>
        public List<string> CreateRecursiveContainerPackage(AddInput input, int userId, DashboardContext db, int? containerParentId = null, bool onlyContainer = false)
        {
            var all = new List<string>();
            var containers = new List<ContainerDto> { };
            // The single-container start needs containerId. Without it, the method falls back to
            // the level under containerParentId.
            if (onlyContainer && input.containerId != null)
            {
                containers = GetRecursiveContainersAndComponentsByContainerId(input.id, input.containerId.Value);
            }
            else
            {
                containers = GetRecursiveContainersAndComponents(input.id, containerParentId);
            }
            if (containers.Any())
            {
                foreach (var container in containers)
                {
                    // PACK_PageID is input.id, the page the containers were selected by, so the
                    // container packages stay linked to that page.
                    var containerPackage = new Package
                    {
                        PACK_CreateDate = DateTime.Now,
                        PACK_Note = input.note,
                        PACK_Status = 0,
                        PACK_Type = 6,
                        PACK_UserID = userId,

                        PACK_ContainerID = container.Id,
                        PACK_PageID = input.id
                    };
                    // The container is serialized with its nested SubContainers, so a parent's
                    // JSON also carries all of its descendant containers.
                    containerPackage.PACK_Object = JsonConvert.SerializeObject(container);
                    db.PACK_PACKAGE.Add(containerPackage);
                    db.SaveChanges();
                    all.Add(containerPackage.PACK_ID.ToString());
                    // Only root components of the container (null PCOM_ParentID) get their own
                    // package. Nested components travel inside their root's subtree.
                    var pcoms = _pageComponentRepository.GetList(x => x.PCOM_PageID == container.PageId && x.PCOM_ContainerID == container.Id && x.PCOM_ParentID == null);
                    foreach (var pcom in pcoms)
                    {
                        var comDetail = _componentRepository.Get(x => x.COM_ID == pcom.PCOM_ComponentID);
                        // A component whose definition is missing is skipped silently, with
                        // neither a package nor an error.
                        if (comDetail == null)
                            continue;
                        var comType = _componentTypeRepository.Get(x => x.CMT_ID == comDetail.COM_TypeID);

                        // A detached copy holds the component's columns and a copy of its
                        // definition. Its subPcoms starts empty and is filled from the loaded
                        // tree.
                        var newPcom = new PageComponent
                        {
                            PCOM_ComponentID = pcom.PCOM_ComponentID,
                            PCOM_CreateDate = pcom.PCOM_CreateDate,
                            PCOM_ID = pcom.PCOM_ID,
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
                            PCOM_AnchorId = pcom.PCOM_AnchorId,
                            PComponent = new Component
                            {
                                COM_CreateDate = comDetail.COM_CreateDate,
                                COM_ID = comDetail.COM_ID,
                                COM_Name = comDetail.COM_Name,
                                COM_Order = comDetail.COM_Order,
                                COM_ParentID = comDetail.COM_ParentID,
                                COM_Properties = comDetail.COM_Properties,
                                COM_ShowInList = comDetail.COM_ShowInList,
                                COM_Slug = comDetail.COM_Slug,
                                COM_Status = comDetail.COM_Status,
                                COM_TypeID = comDetail.COM_TypeID
                            },
                            subPcoms = new List<PageComponent>()
                        };
                        // GetRecursivePcom reloads the row through db and ignores newPcom, so only
                        // the loaded children are copied across. A leaf returns null subPcoms,
                        // hence the null check.
                        var loadedPcom = GetRecursivePcom(pcom.PCOM_ID, newPcom, db);
                        if (loadedPcom.subPcoms != null)
                            newPcom.subPcoms.AddRange(loadedPcom.subPcoms);

                        var pcomPackage = new Package
                        {
                            PACK_CreateDate = DateTime.Now,
                            PACK_Note = input.note,
                            PACK_Status = 0,
                            PACK_Type = 5,
                            PACK_UserID = userId,

                            PACK_PcomID = pcom.PCOM_ID,
                            PACK_PageID = input.id,
                            PACK_ContainerID = container.Id
                        };
                        Entities.Dtos.PPcom.PcomModel pcomModel = new(newPcom);
                        pcomPackage.PACK_Object = JsonConvert.SerializeObject(pcomModel);
                        db.PACK_PACKAGE.Add(pcomPackage);
                        db.SaveChanges();
                        all.Add(pcomPackage.PACK_ID.ToString());
                    }
                    if (container.SubContainers != null && container.SubContainers.Any())
                    {
                        // One call packages all sub-containers of this container.
                        var subPackages = CreateRecursiveContainerPackage(input, userId, db, container.Id);
                        // Sub-container package ids follow this container's own component ids in
                        // the returned list.
                        all.AddRange(subPackages);
                    }
                }
            }
            return all;
        }

        /// <summary>
        /// Looks the package up by id. An unknown id is reported as ContentNotFound rather than as
        /// Ok with null.
        /// </summary>
        public async Task<ServiceResult<Package>> GetPackageByIdAsync(int packageId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var pack = await context.PACK_PACKAGE.FirstOrDefaultAsync(t => t.PACK_ID == packageId);

                    if (pack == null)
                    {
                        response = ServiceResult<Package>.Fail("Paket bulunamadı", Messages.ContentNotFound);
                        return response;
                    }
                    response = ServiceResult<Package>.Ok(pack, Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Marks every column as modified and writes the package as given. Unlike AddPackageAsync,
        /// status and dates are not reset, so they stay whatever the caller supplies.
        /// </summary>
        public async Task<ServiceResult<Package>> UpdatePackageAsync(Package package)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    context.Entry(package).State = EntityState.Modified;
                    await context.SaveChangesAsync();
                    response = ServiceResult<Package>.Ok(package, Messages.Update);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Picks the highest-id package with status 1 for the page. When none exists, the result is
        /// Ok with a null value rather than a failure.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<Package>.Ok(
                        await context.PACK_PACKAGE
                            .Where(t => t.PACK_PageID == pageId && t.PACK_Status == 1)
                            .OrderByDescending(t => t.PACK_ID)
                            .FirstOrDefaultAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Same pattern as the page variant, keyed by PACK_MenuID. Ok with null means no status-1
        /// package exists for the menu.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<Package>.Ok(
                        await context.PACK_PACKAGE
                            .Where(t => t.PACK_MenuID == menuId && t.PACK_Status == 1)
                            .OrderByDescending(t => t.PACK_ID)
                            .FirstOrDefaultAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Same pattern keyed by PACK_FileID. The highest PACK_ID among status-1 rows wins.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<Package>.Ok(
                        await context.PACK_PACKAGE
                            .Where(t => t.PACK_FileID == fileId && t.PACK_Status == 1)
                            .OrderByDescending(t => t.PACK_ID)
                            .FirstOrDefaultAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Same pattern keyed by PACK_SettingID. No status-1 row gives Ok with null.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<Package>.Ok(
                        await context.PACK_PACKAGE
                            .Where(t => t.PACK_SettingID == settingId && t.PACK_Status == 1)
                            .OrderByDescending(t => t.PACK_ID)
                            .FirstOrDefaultAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Same pattern keyed by PACK_PcomID. Only packages that name this component directly
        /// count, not container packages that include it in their JSON.
        /// </summary>
        public async Task<ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId)
        {
            var response = new ServiceResult<Package>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<Package>.Ok(
                        await context.PACK_PACKAGE
                            .Where(t => t.PACK_PcomID == pcomId && t.PACK_Status == 1)
                            .OrderByDescending(t => t.PACK_ID)
                            .FirstOrDefaultAsync(),
                        Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Package>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Synchronous twin of GetMenuListAsync, returning the whole MNU_MENU table.
        /// </summary>
        public ServiceResult<List<Menu>> GetMenuList()
        {
            var response = new ServiceResult<List<Menu>>();
            try
            {
                using (var context = new DashboardContext())
                {
                    response = ServiceResult<List<Menu>>.Ok(context.MNU_MENU.ToList(), Messages.Success);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<List<Menu>>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Synchronous twin of GetPageByIdAsync. For a reference type, default is null, so this is
        /// a null check.
        /// </summary>
        public ServiceResult<Page> GetPageByID(int id)
        {
            var response = new ServiceResult<Page>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var page = context.PAG_PAGE.Find(id);

                    if (page == default)
                    {
                        response = ServiceResult<Page>.Fail("Sayfa bulunamadı", Messages.ContentNotFound);
                    }
                    else
                    {
                        response = ServiceResult<Page>.Ok(page, Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<Page>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Synchronous twin of GetPageTypeAsync with the same not-found handling.
        /// </summary>
        public ServiceResult<PageType> GetPageType(int id)
        {
            var response = new ServiceResult<PageType>();
            try
            {
                using (var context = new DashboardContext())
                {
                    var type = context.PGT_PAGE_TYPE.Find(id);

                    if (type == default)
                    {
                        response = ServiceResult<PageType>.Fail("Sayfa tipi bulunamadı", Messages.ContentNotFound);
                    }
                    else
                    {
                        response = ServiceResult<PageType>.Ok(type, Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<PageType>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Synchronous counterpart of CommandAsync with identical transaction handling: all
        /// statements commit together, or a failure rolls back the ones already run.
        /// </summary>
        public ServiceResult<bool> Command(SqlScript script)
        {
            var response = new ServiceResult<bool>();
            try
            {
                using DashboardContext db = new DashboardContext();
                using var transaction = db.Database.BeginTransaction();
                try
                {
                    Execute(db, script);
                    db.SaveChanges();
                    transaction.Commit();
                    response = ServiceResult<bool>.Ok(true, Messages.Success);
                }
                catch (Exception ex)
                {
                    transaction.Rollback();
                    response = ServiceResult<bool>.Fail(DescribeException(ex), Messages.Error);
                }
            }
            catch (Exception ex)
            {
                response = ServiceResult<bool>.Fail(DescribeException(ex), Messages.Error);
            }
            return response;
        }

        /// <summary>
        /// Synchronous twin of GetPageContainerByIdAsync. Each level of the tree still opens its
        /// own context.
        /// </summary>
        public ServiceResult<Container> GetPageContainerByID(int id)
        {
            var response = new ServiceResult<Container>();
            try
            {
                response = ServiceResult<Container>.Ok(GetRecursiveContainer(id, new Container()), Messages.Success);
            }
            catch (Exception ex)
            {
                response = ServiceResult<Container>.Fail(ex.Message, Messages.Error);
            }
            return response;
        }
    }
}
