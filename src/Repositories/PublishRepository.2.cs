/*
 * Builds and reads publication packages: rows in PACK_PACKAGE that hold a JSON snapshot of a page,
 * menu, file, setting, page component or container. New packages are saved with status 0, and the
 * read methods treat status 1 as approved. AddPackageWithInputAsync is the main entry: it picks a
 * branch by input type, loads the item, serializes a model of it and saves the package. For pages
 * and containers it then calls CreateRecursiveContainerPackage, which walks the container tree on
 * the same context and saves one package per container and per root page component. Most other
 * members open their own DashboardContext for each call and wrap the outcome in ServiceResult,
 * turning exceptions into Fail results.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Repositories
{
    /// <summary>
    /// Implements IPublishRepository through direct DashboardContext queries plus the injected
    /// repositories. Its only state is the readonly dependencies set in the constructor; every
    /// context is created inside the method that uses it.
    /// </summary>
    public class PublishRepository : IPublishRepository
    {

        /// <summary>
        /// Lists a container's root page components while CreateRecursiveContainerPackage walks the
        /// tree.
        /// </summary>
        private readonly IPageComponentRepository _pageComponentRepository;
        private readonly IMapper _mapper;
        /// <summary>
        /// Supplies the page type that is serialized together with the page in a page package.
        /// </summary>
        private readonly IPageTypeRepository _pageTypeRepository;
        /// <summary>
        /// Supplies the selected menu item and the full menu list for a menu package.
        /// </summary>
        private readonly IMenuRepository _menuRepository;
        /// <summary>
        /// Read one level at a time to build a file package's type chain from its parent links.
        /// </summary>
        private readonly IFileTypeRepository _fileTypeRepository;
        /// <summary>
        /// Resolves component definitions, both for a single component package and for components
        /// found during the container walk.
        /// </summary>
        private readonly IComponentRepository _componentRepository;
        private readonly IComponentTypeRepository _componentTypeRepository;
        /// <summary>
        /// Source of the container rows that become ContainerDto trees.
        /// </summary>
        private readonly IContainerRepository _containerRepository;

        /// <summary>
        /// Only stores the injected dependencies and does no I/O, so constructing the repository
        /// never touches the database.
        /// </summary>
        public PublishRepository(IPageComponentRepository pageComponentRepository, IMapper mapper, IPageTypeRepository pageTypeRepository, IMenuRepository menuRepository, IFileTypeRepository fileTypeRepository, IComponentRepository componentRepository, IComponentTypeRepository componentTypeRepository, IContainerRepository containerRepository)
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
        /// EF'in DbUpdateException'ları SaveChanges sırasındaki failing SQL'i
        /// InnerException'da (nested) taşır; gerçek neden (ör. "FLT_ID = NULL")
        /// bu en alt katmanda durur. ServiceResult.Message doğrudan istemciye
        /// gittiği için buradan o alt mesajı açıyoruz — son SqlException'a kadar.
        /// </summary>
        private static string DescribeException(Exception ex)
        {
            // Starts at the outer exception and follows InnerException to the deepest one. For
            // example, a DbUpdateException wrapping a SqlException yields the SqlException's
            // message, and an exception with no inner exception yields its own message.
            var current = ex;
            while (current.InnerException != null)
            {
                current = current.InnerException;
            }
            return current.Message;
        }
        /// <summary>
        /// Runs a caller-supplied SQL script inside one transaction on a fresh context and reports
        /// success as Ok(true). Any failure rolls the script back and reports the innermost
        /// exception message. All the database calls are synchronous, so the work is done before
        /// the returned task completes.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<bool>> CommandAsync(string script)
        {
            DTO.Response.ServiceResult<bool> _result = new();
            try
            {
                // The outer try covers context creation and BeginTransaction, which the inner
                // catch cannot reach because they run before it.
                using (var context = new DashboardContext())
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            // Every brace is doubled before the script is executed, e.g. 'a{b}'
                            // becomes 'a{{b}}'. The script is otherwise passed unchanged and with
                            // no parameters.
                            script = script.Replace("{", "{{").Replace("}", "}}");
                            context.Database.ExecuteSqlRaw(script);
                            context.SaveChanges();
                            // Commit comes after the script, so a failing statement jumps to the
                            // catch without committing, and the rollback there undoes any
                            // statements that had already run.
                            transaction.Commit();
                            _result = DTO.Response.ServiceResult<bool>.Ok(true, Constant.Messages.Success);
                        }
                        catch (Exception ex)
                        {
                            // Rolls back first and then reports the innermost exception's message
                            // rather than the wrapper's generic text.
                            transaction.Rollback();
                            _result = DTO.Response.ServiceResult<bool>.Fail(DescribeException(ex), Constant.Messages.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<bool>.Fail(DescribeException(ex), Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Returns every MNU_MENU row with no filter. An empty table gives Ok with an empty list;
        /// only an exception produces Fail, carrying the top-level message.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Menu>>> GetMenuListAsync()
        {
            DTO.Response.ServiceResult<List<Menu>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var list = await context.MNU_MENU.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Menu>>.Ok(list, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Menu>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same pattern as GetMenuListAsync over PAG_PAGE: every row, unfiltered.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Page>>> GetPageListAsync()
        {
            DTO.Response.ServiceResult<List<Page>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var result = await context.PAG_PAGE.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Page>>.Ok(result, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Page>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Find first checks the context's change tracker, which is empty on this new context, so
        /// it always queries by primary key. A missing id gives Fail with ContentNotFound instead
        /// of Ok with null.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Page>> GetPageByIdAsync(int id)
        {
            DTO.Response.ServiceResult<Page> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var page = await context.PAG_PAGE.FindAsync(id);
                    if (page == null)
                    {
                        _result = DTO.Response.ServiceResult<Page>.Fail("Sayfa bulunamadı", Constant.Messages.ContentNotFound);
                    }
                    else
                    {
                        _result = DTO.Response.ServiceResult<Page>.Ok(page, Constant.Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Page>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same lookup-by-key pattern as GetPageByIdAsync, applied to page types.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<PageType>> GetPageTypeAsync(int id)
        {
            DTO.Response.ServiceResult<PageType> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var pageType = await context.PGT_PAGE_TYPE.FindAsync(id);
                    if (pageType == null)
                    {
                        _result = DTO.Response.ServiceResult<PageType>.Fail("Sayfa tipi bulunamadı", Constant.Messages.ContentNotFound);
                    }
                    else
                    {
                        _result = DTO.Response.ServiceResult<PageType>.Ok(pageType, Constant.Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<PageType>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Returns every component definition row, unfiltered.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Component>>> GetComponentListAsync()
        {
            DTO.Response.ServiceResult<List<Component>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var components = await context.COM_COMPONENT.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Component>>.Ok(components, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Component>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Builds the component tree rooted at id through GetRecursivePcom on a single context. An
        /// unknown id still returns Ok, carrying a blank PageComponent rather than a failure.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<PageComponent>> GetPageComponentByIdAsync(int id)
        {
            DTO.Response.ServiceResult<PageComponent> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    _result = DTO.Response.ServiceResult<PageComponent>.Ok(GetRecursivePcom(id, new PageComponent(), context), Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<PageComponent>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Loads the page component with the given id, attaches its component definition and then,
        /// depth first, the trees of every component whose PCOM_ParentID is that id. The pcom
        /// argument is replaced by the loaded row, so the returned object is the instance tracked
        /// by context. Because Find returns an entity the context already tracks, a second call for
        /// the same id on the same context yields the same instances with subPcoms reassigned.
        /// </summary>
        public PageComponent GetRecursivePcom(int id, PageComponent pcom, DashboardContext context)
        {
            pcom = context.PCOM_PAGE_COMPONENT.Find(id);
            // An unknown id yields a new blank PageComponent rather than null, so a dangling child
            // id still adds an element to its parent's list.
            if (pcom == null) return new PageComponent();

            // PComponent is null when the definition row does not exist; nothing here checks for
            // that.
            pcom.PComponent = context.COM_COMPONENT.Find(pcom.PCOM_ComponentID);

            // One query per node fetches its direct children. A node with no children keeps
            // subPcoms as it was, which ends the recursion at leaves, so parent links must form a
            // tree. Example: 5 with children 8 and 9, where 9 has child 12, gives 5 -> [8, 9 ->
            // [12]].
            List<PageComponent>? subPcoms = context.PCOM_PAGE_COMPONENT.Where(x => x.PCOM_ParentID == id)?.ToList();
            if (subPcoms != null && subPcoms.Any())
            {
                pcom.subPcoms = new List<PageComponent>();
                foreach (PageComponent item in subPcoms)
                {
                    // Each child is reloaded by its id through the recursive call instead of using
                    // the queried item directly, so the child also gets its own definition and
                    // children.
                    pcom.subPcoms.Add(GetRecursivePcom(item.PCOM_ID, new PageComponent(), context));
                }
            }
            return pcom;
        }



        /// <summary>
        /// Ok wraps whatever GetRecursiveContainer returns, so a missing id gives Ok with an empty
        /// Container; only exceptions become Fail.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Container>> GetPageContainerByIdAsync(int id)
        {
            DTO.Response.ServiceResult<Container> _result = new();
            try
            {
                _result = DTO.Response.ServiceResult<Container>.Ok(GetRecursiveContainer(id, new Container()), Constant.Messages.Success);
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Container>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Finds container id and recursively fills SubList with the containers whose CON_ParentID
        /// is that id. Each recursion level opens its own DashboardContext and keeps it open while
        /// it descends, so a tree of depth d holds d contexts at once. The cont argument is
        /// replaced by the found row.
        /// </summary>
        private Container GetRecursiveContainer(int id, Container cont)
        {
            using (var context = new DashboardContext())
            {
                cont = context.CON_CONTAINER.Find(id);
                // A missing id returns a fresh Container rather than null, which the parent then
                // adds to its SubList.
                if (cont == null) return new Container();
                var subCons = context.CON_CONTAINER.Where(x => x.CON_ParentID == id)?.ToList();

                // SubList is assigned only when children exist, so leaf containers keep whatever
                // value the entity already has for it.
                if (subCons != null && subCons.Any())
                {
                    cont.SubList = new List<Container>();
                    foreach (var item in subCons)
                    {
                        cont.SubList.Add(GetRecursiveContainer(item.CON_ID, new Container()));
                    }
                }
            }
            return cont;
        }

        /// <summary>
        /// Loads all component definitions and all page components in two queries and links them in
        /// memory. The result is the flat list of every page component, where each item also points
        /// to its direct children. Example: rows 1, 2 and 3, with 2 and 3 under 1, give a
        /// three-item list in which item 1's subPcoms holds the same instances as items 2 and 3.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<PageComponent>>> GetPageComponentListAsync()
        {
            DTO.Response.ServiceResult<List<PageComponent>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    // Tüm componentleri bir kere çekiyoruz
                    var allComponents = await context.COM_COMPONENT.ToListAsync();

                    // Tüm pcomları çekiyoruz
                    var pcoms = await context.PCOM_PAGE_COMPONENT.ToListAsync();

                    foreach (var item in pcoms)
                    {
                        // Each item scans the whole list for its children and the definition list
                        // for its component, so work grows with the square of the row count. The
                        // child lists share object instances with the top-level list rather than
                        // copying them.
                        item.subPcoms = pcoms.Where(x => x.PCOM_ParentID == item.PCOM_ID).ToList();

                        // A page component whose definition is missing gets a blank Component
                        // instead of null.
                        item.PComponent = allComponents.FirstOrDefault(x => x.COM_ID == item.PCOM_ComponentID) ?? new Component();
                    }

                    _result = DTO.Response.ServiceResult<List<PageComponent>>.Ok(pcoms, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<PageComponent>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Returns every FL_FILE row, unfiltered, with the same error handling as the other list
        /// readers.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<DAL.Entity.File>>> GetFileListAsync()
        {
            DTO.Response.ServiceResult<List<DAL.Entity.File>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var files = await context.FL_FILE.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<DAL.Entity.File>>.Ok(files, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<DAL.Entity.File>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Returns every FLT_FILETYPE row, unfiltered.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<FileType>>> GetFileTypeListAsync()
        {
            DTO.Response.ServiceResult<List<FileType>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var fileTypes = await context.FLT_FILETYPE.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<FileType>>.Ok(fileTypes, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<FileType>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Returns every SET_SETTING row, unfiltered.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Setting>>> GetSettingListAsync()
        {
            DTO.Response.ServiceResult<List<Setting>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var settings = await context.SET_SETTING.ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Setting>>.Ok(settings, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Setting>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Filters by exact status and orders newest first by PACK_ID. In this class, status 0 is
        /// set on every new package and status 1 is what the approved lookups select.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Package>>> GetPackageListByStatusAsync(int status)
        {
            DTO.Response.ServiceResult<List<Package>> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    // PACK_ID'ye göre büyükten küçüğe sıralama
                    var packages = await context.PACK_PACKAGE
                        .Where(x => x.PACK_Status == status)
                        .OrderByDescending(d => d.PACK_ID)
                        .ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Package>>.Ok(packages, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Package>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Belirli statüye sahip paketleri, verilen sayfa ID'leriyle eşleşenleri getirir.
        /// </summary>
        /// <param name="status">Paket statüsü</param>
        /// <param name="pageIds">Paketlerin filtreleneceği sayfa ID'leri</param>
        public async Task<DTO.Response.ServiceResult<List<Package>>> GetPackageListByStatusAndPageIdsAsync(
            int status, IEnumerable<int> pageIds)
        {
            DTO.Response.ServiceResult<List<Package>> _result = new();
            try
            {
                // pageIds is enumerated once into a list that the query then uses. Packages with a
                // null PACK_PageID never match, and an empty id list yields an empty result.
                var ids = pageIds.ToList();
                using (var context = new DashboardContext())
                {
                    var packages = await context.PACK_PACKAGE
                        .Where(x => x.PACK_Status == status
                                 && x.PACK_PageID.HasValue
                                 && ids.Contains(x.PACK_PageID.Value))
                        .OrderByDescending(d => d.PACK_ID)
                        .ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Package>>.Ok(packages, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Package>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Verilen sayfa ID'lerine ait son onaylanmış (Status=1) paketleri döner.
        /// Her sayfa için en son PACK_ID'ye sahip paket alınır (GroupBy + OrderByDescending).
        /// </summary>
        public async Task<DTO.Response.ServiceResult<List<Package>>> GetLastApprovedPackagesByPageIdsAsync(IEnumerable<int> pageIds)
        {
            DTO.Response.ServiceResult<List<Package>> _result = new();
            try
            {
                // Grouping by page keeps at most one package per requested page: the approved one
                // with the largest PACK_ID. Pages with no approved package are absent, and the
                // query sets no order for the result. Example: page 4 with approved packages 10
                // and 15, and page 7 with none, yield only package 15.
                var ids = pageIds.ToList();
                using (var context = new DashboardContext())
                {
                    var packages = await context.PACK_PACKAGE
                        .Where(x => x.PACK_Status == 1
                                 && x.PACK_PageID.HasValue
                                 && ids.Contains(x.PACK_PageID.Value))
                        .GroupBy(x => x.PACK_PageID)
                        .Select(g => g.OrderByDescending(x => x.PACK_ID).First())
                        .ToListAsync();
                    _result = DTO.Response.ServiceResult<List<Package>>.Ok(packages, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<Package>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Verilen paket listesini toplu olarak günceller (SaveChanges tek seferde tüm değişiklikleri commit eder).
        /// </summary>
        public async Task UpdatePackagesRangeAsync(IEnumerable<Package> packages)
        {
            // Each package is attached as Modified, so every mapped column is written from the
            // passed objects, not only the changed ones, and all updates go out in one
            // SaveChangesAsync. There is no catch, so failures propagate to the caller, unlike the
            // methods that return ServiceResult.
            using (var context = new DashboardContext())
            {
                foreach (var item in packages)
                {
                    context.Entry(item).State = EntityState.Modified;
                }
                await context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Copies only the listed fields from the caller's package into a new one. A
        /// caller-supplied PACK_ID, status or creation date is ignored: status is forced to 0 and
        /// the date is the server's local time.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> AddPackageAsync(Package package)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                var newPack = new Package()
                {
                    PACK_UserID = package.PACK_UserID,
                    PACK_CreateDate = DateTime.Now,
                    PACK_Status = 0, //Bekliyor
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
                    // After saving, newPack carries any store-generated key, and that same object
                    // is returned in the result.
                    await db.SaveChangesAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(newPack, Constant.Messages.Added);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Creates a pending package for one item chosen by input.type (1 page, 2 menu, 3 file, 4
        /// setting, 5 page component, 6 container) and input.id, storing a JSON model of the item
        /// in PACK_Object. A lookup that finds nothing returns Fail with ContentNotFound, and an
        /// unknown type returns Fail with Error. Page and container requests also package a
        /// container tree through CreateRecursiveContainerPackage, and their success message lists
        /// the created package numbers.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<object>> AddPackageWithInputAsync(AddInput input, int userId)
        {
            DTO.Response.ServiceResult<object> _result = new();
            // A null note is replaced with an empty string on the input object itself. The caller
            // therefore sees the change, and every container and component package built from this
            // input gets the empty note.
            if (input.note == null) input.note = string.Empty;
            // Built before the try, so the shared fields (date, note, status 0, type, user) are
            // set before any branch runs. Each branch that saves it adds only the id column for
            // its own kind.
            var newpack = new Package()
            {
                PACK_CreateDate = DateTime.Now,
                PACK_Note = input.note,
                PACK_Status = 0,
                PACK_Type = input.type,
                PACK_UserID = userId
            };
            try
            {
                // Every branch uses this one context. Each SaveChangesAsync or SaveChanges commits
                // on its own, so an exception in a later step leaves the packages that were
                // already saved.
                using (var db = new DashboardContext())
                {
                    if (input.type == 1) //Sayfa
                    {
                        newpack.PACK_PageID = input.id;
                        var _item = db.PAG_PAGE.FirstOrDefault(t => t.PAG_ID == input.id);
                        if (_item == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail("Sayfa bulunamadı id: " + input.id, Constant.Messages.ContentNotFound);
                        }
                        // The page type is read through the repository rather than db and is
                        // passed with the page into PageModel, whose serialized form becomes the
                        // package object.
                        var pageType = _pageTypeRepository.Get(x => x.PGT_ID == _item.PAG_TypeID);
                        var pageTypeModel = new Entities.Dtos.PPage.PageModel(_item, pageType);
                        string json = JsonConvert.SerializeObject(pageTypeModel);
                        newpack.PACK_Object = json;
                        db.PACK_PACKAGE.Add(newpack);
                        // The page package is saved before its containers, so its PACK_ID already
                        // exists when the number list is built.
                        await db.SaveChangesAsync();

                        // With containerParentId left null, this packages every top-level
                        // container of page input.id together with their root components and
                        // nested containers, and returns their ids in creation order.
                        var containerPackIds = CreateRecursiveContainerPackage(input, userId, db);
                        containerPackIds.Add(newpack.PACK_ID.ToString());
                        // The ids are sorted as strings, not numbers: ids 9, 10 and 11 come out as
                        // "10,11,9".
                        containerPackIds = containerPackIds.OrderBy(x => x).ToList();
                        string containerPackNumbers = string.Join(",", containerPackIds);
                        _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket numaraları: " + containerPackNumbers, Constant.Messages.Success);
                    }
                    else if (input.type == 2) //Menü
                    {
                        newpack.PACK_MenuID = input.id;
                        // The menu item is read through the menu repository rather than db; a
                        // missing item fails before anything is saved.
                        var menuObj = _menuRepository.Get(x => x.MNU_ID == input.id);
                        if (menuObj == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail("Menü bulunamadı (id: " + input.id + ")", Constant.Messages.ContentNotFound);
                        }
                        var menuList = _menuRepository.GetList().ToList();
                        // MenuModel receives both the selected item and the whole menu list, and
                        // that combined model is what gets serialized.
                        var menuModel = new Entities.Dtos.PMenu.MenuModel(menuObj, menuList);
                        string json_menu = JsonConvert.SerializeObject(menuModel);
                        newpack.PACK_Object = json_menu;
                        db.PACK_PACKAGE.Add(newpack);
                        await db.SaveChangesAsync();
                        _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + newpack.PACK_ID, Constant.Messages.Success);
                    }
                    else if (input.type == 3) //Dosya
                    {
                        newpack.PACK_FileID = input.id;

                        var _fileEntity = db.FL_FILE.FirstOrDefault(t => t.FL_ID == input.id);
                        if (_fileEntity == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail("Dosya bulunamadı (id: " + input.id + ")", Constant.Messages.ContentNotFound);
                        }

                        // FL_TypeID üzerinden üst zinciri (kök -> kendisi) çöz ve typeChain olarak paketle.
                        var typeChain = new List<Entities.Dtos.PFile.FileTypeModel>();
                        // Walks upward from the file's own type through FLT_ParentID until a type
                        // has no parent or a parent row is missing. A file with a null FL_TypeID
                        // gets an empty chain. The loop relies on parent links never leading back
                        // to a type already visited.
                        int? currentTypeId = _fileEntity.FL_TypeID;
                        while (currentTypeId != null)
                        {
                            var ftEntity = _fileTypeRepository.Get(x => x.FLT_ID == currentTypeId);
                            if (ftEntity == null) break;
                            typeChain.Add(new Entities.Dtos.PFile.FileTypeModel
                            {
                                id = ftEntity.FLT_ID,
                                name = ftEntity.FLT_Name,
                                parentid = ftEntity.FLT_ParentID
                            });
                            currentTypeId = ftEntity.FLT_ParentID;
                        }
                        // Reversed so that the root comes first. For example, type 7 under 3,
                        // which is under root 1, is gathered as 7, 3, 1 and stored as 1, 3, 7.
                        typeChain.Reverse();

                        var fileModel = new Entities.Dtos.PFile.FileModel
                        {
                            date = _fileEntity.FL_Date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                            id = _fileEntity.FL_ID,
                            link = _fileEntity.FL_Link,
                            name = _fileEntity.FL_Name,
                            slug = _fileEntity.FL_Slug,
                            status = _fileEntity.FL_Status,
                            typeChain = typeChain
                        };

                        string json_file = JsonConvert.SerializeObject(fileModel);
                        newpack.PACK_Object = json_file;
                        db.PACK_PACKAGE.Add(newpack);
                        await db.SaveChangesAsync();
                        _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + newpack.PACK_ID, Constant.Messages.Success);
                    }
                    else if (input.type == 4) //Ayar
                    {
                        newpack.PACK_SettingID = input.id;
                        var _setEntity = db.SET_SETTING.FirstOrDefault(t => t.SET_ID == input.id);
                        if (_setEntity == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail("Ayar bulunamadı (id: " + input.id + ")", Constant.Messages.ContentNotFound);
                        }
                        // The setting package holds just these five fields under lowercase names.
                        var setModel = new Entities.Dtos.PSetting.SettingModel
                        {
                            id = _setEntity.SET_ID,
                            name = _setEntity.SET_Name,
                            status = _setEntity.SET_Status,
                            type = _setEntity.SET_Type,
                            value = _setEntity.SET_Value
                        };
                        string json_set = JsonConvert.SerializeObject(setModel);
                        newpack.PACK_Object = json_set;
                        db.PACK_PACKAGE.Add(newpack);
                        await db.SaveChangesAsync();
                        _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + newpack.PACK_ID, Constant.Messages.Success);
                    }
                    else if (input.type == 5) //Component
                    {
                        newpack.PACK_PcomID = input.id;
                        var _pcomEntity = db.PCOM_PAGE_COMPONENT.AsNoTracking().FirstOrDefault(t => t.PCOM_ID == input.id);
                        if (_pcomEntity == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail(
                                "Sayfadaki bileşen bulunamadı (id: " + input.id + ")",
                                Constant.Messages.ContentNotFound);
                        }

                        // _pcomEntity AsNoTracking okunur; GetRecursivePcom içindeki
                        // context.PCOM_PAGE_COMPONENT.Find(...) böylece ayrı bir instance döner ve alt bileşenler bir kez eklenir.
                        var _comEntity = _componentRepository.Get(x => x.COM_ID == _pcomEntity.PCOM_ComponentID);

                        // A page component whose definition row is gone is refused, and the
                        // message names the component and its definition id.
                        if (_comEntity == null)
                        {
                            return DTO.Response.ServiceResult<object>.Fail(
                                "Bileşenin bağlı olduğu bileşen tanımı silinmiş veya bulunamadı (bileşen: " + _pcomEntity.PCOM_Name + ", tanım id: " + _pcomEntity.PCOM_ComponentID + ")",
                                Constant.Messages.ContentNotFound);
                        }

                        // The definition is copied field by field into a new Component instead of
                        // attaching the repository's instance to the entity.
                        _pcomEntity.PComponent = new Component
                        {
                            COM_ID = _comEntity.COM_ID,
                            COM_CreateDate = _comEntity.COM_CreateDate,
                            COM_Name = _comEntity.COM_Name,
                            COM_Order = _comEntity.COM_Order,
                            COM_ParentID = _comEntity.COM_ParentID,
                            COM_Properties = _comEntity.COM_Properties,
                            COM_ShowInList = _comEntity.COM_ShowInList,
                            COM_Slug = _comEntity.COM_Slug,
                            COM_Status = _comEntity.COM_Status,
                            COM_TypeID = _comEntity.COM_TypeID
                        };

                        if (_pcomEntity.PComponent != null)
                        {
                            _pcomEntity.subPcoms = new List<PageComponent>();
                            // Returns the tracked copy loaded by Find, together with its child
                            // tree. Only that child list is taken over into the untracked entity;
                            // a null list adds nothing.
                            var pr = GetRecursivePcom(_pcomEntity.PCOM_ID, _pcomEntity, db);
                            _pcomEntity.subPcoms.AddRange(pr.subPcoms ?? new List<PageComponent>());
                        }

                        // PcomModel is built from the untracked entity, which now carries the
                        // copied definition and the child tree.
                        var pcomModel = new Entities.Dtos.PPcom.PcomModel(_pcomEntity);
                        string json_pcom = JsonConvert.SerializeObject(pcomModel);
                        newpack.PACK_Object = json_pcom;
                        db.PACK_PACKAGE.Add(newpack);
                        await db.SaveChangesAsync();
                        _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket no: " + newpack.PACK_ID, Constant.Messages.Success);
                    }
                    else if (input.type == 6) //Container
                    {
                        /*
                         * Container ve altındaki container/componentler,
                         * CreateRecursiveContainerPackage üzerinden yalnızca bu container'dan başlanarak paketlenir.
                         */
                        var searchConEntity = db.CON_CONTAINER.FirstOrDefault(t => t.CON_ID == input.id);
                        // An unknown container id fails with ContentNotFound. Otherwise an input
                        // is built from the container's own page, so the walk searches within that
                        // page.
                        if (searchConEntity != null)
                        {
                            // Container'ın üst container'ı (kökteyse null)
                            int? pageRootParentId = searchConEntity.CON_ParentID;

                            // Setting type 1 together with containerId sends the walk to this
                            // single container. Using the container's page as id means every
                            // created package records that page in PACK_PageID.
                            Dashboard.Backend.BLL.DTO.Request.Publish.AddInput containersInput = new Dashboard.Backend.BLL.DTO.Request.Publish.AddInput()
                            {
                                id = searchConEntity.CON_PageID,
                                note = input.note,
                                type = 1,
                                containerId = searchConEntity.CON_ID
                            };

                            // onlyContainer plus a containerId selects just this container and its
                            // subtree, so the page's sibling containers are left out.
                            List<string> containerPackIds = CreateRecursiveContainerPackage(containersInput, userId, db, pageRootParentId, onlyContainer: true);
                            containerPackIds = containerPackIds.OrderBy(x => x).ToList();
                            containerPackIds.Add(newpack.PACK_ID.ToString());
                            string containerPackNumbers = string.Join(",", containerPackIds);
                            _result = DTO.Response.ServiceResult<object>.Ok("Onaya gönderildi, paket numaraları: " + containerPackNumbers, Constant.Messages.Success);
                        }
                        else
                        {
                            _result = DTO.Response.ServiceResult<object>.Fail("Container bulunamadı", Constant.Messages.ContentNotFound);
                        }
                    }
                    else
                    {
                        // Any other type value fails before anything is saved.
                        _result = DTO.Response.ServiceResult<object>.Fail("Geçersiz paket tipi", Constant.Messages.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // Gerçek hatayı (ek detayla) Message'a taşıyoruz — debug için tip bilgisi de ekleniyor
                _result = DTO.Response.ServiceResult<object>.Fail(
                    "Paket oluşturulamadı (" + ex.GetType().Name + "): " + DescribeException(ex),
                    Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Builds a ContainerDto tree for one page: the containers whose parent equals
        /// containerParentId (null asks for those with no parent), each with SubContainers filled
        /// by recursing on its own id. Only container rows are read, and one repository query runs
        /// for each node visited. No match returns an empty list, which also ends the recursion at
        /// leaves.
        /// </summary>
        public List<ContainerDto> GetRecursiveContainersAndComponents(int pageId, int? containerParentId, bool showPassives = false)
        {
            List<ContainerDto> containers = new List<ContainerDto>();

            //İlk olarak sayfadaki Container'ları alıyoruz
            List<ContainerDto> mainContainers = _containerRepository.GetList(x => x.CON_PageID == pageId && x.CON_ParentID == containerParentId)
            .Select(x => new ContainerDto
            {
                Id = x.CON_ID,
                CreateDate = x.CON_CreateDate,
                CSS = x.CON_CSS,
                Name = x.CON_Name,
                Order = x.CON_Order,
                PageId = x.CON_PageID,
                ParentID = x.CON_ParentID,
                Status = x.CON_Status,
                Slug = x.CON_Slug,
            }).ToList();

            if (mainContainers.Any())
            {
                // The returned list holds the same DTO objects whose SubContainers the loop below
                // fills.
                containers.AddRange(mainContainers);

                //Container'ların içerisindeki Container'ları recursive bir şekilde alıyoruz
                foreach (ContainerDto container in mainContainers)
                {
                    container.SubContainers = GetRecursiveContainersAndComponents(pageId, container.Id, showPassives);
                }
                return containers;
            }
            else return containers;
        }

        /// <summary>
        /// Container ID'sine göre filtreli alt container ağacı getirir
        /// </summary>
        /// <param name="pageId">Sayfa ID</param>
        /// <param name="containerId">Arama yapılacak Container ID</param>
        /// <param name="showPassives">Pasif containerları göster</param>
        /// <returns>Container ve alt containerları</returns>
        public List<ContainerDto> GetRecursiveContainersAndComponentsByContainerId(int pageId, int containerId, bool showPassives = false)
        {
            // Same shape as GetRecursiveContainersAndComponents, but the top level is the single
            // container matching both page and id. A container on another page, or an unknown id,
            // gives an empty list.
            List<ContainerDto> containers = new List<ContainerDto>();

            //İlk olarak sayfadaki ilgili Container'ı alıyoruz
            List<ContainerDto> mainContainers = _containerRepository.GetList(x => x.CON_PageID == pageId && x.CON_ID == containerId)
            .Select(x => new ContainerDto
            {
                Id = x.CON_ID,
                CreateDate = x.CON_CreateDate,
                CSS = x.CON_CSS,
                Name = x.CON_Name,
                Order = x.CON_Order,
                PageId = x.CON_PageID,
                ParentID = x.CON_ParentID,
                Status = x.CON_Status,
                Slug = x.CON_Slug,
            }).ToList();

            if (mainContainers.Any())
            {
                containers.AddRange(mainContainers);

                //Container'ların içerisindeki Container'ları recursive bir şekilde alıyoruz
                foreach (ContainerDto container in mainContainers)
                {
                    // Below that root, children are found by parent id through the general method.
                    container.SubContainers = GetRecursiveContainersAndComponents(pageId, container.Id, showPassives);
                }
                return containers;
            }
            else return containers;
        }

        /// <summary>
        /// Saves a pending type-6 package for each container in the selected list, and for each one
        /// a type-5 package per root page component, then recurses into sub containers. Returns the
        /// new PACK_IDs as strings in depth-first order. It works on the caller's db and saves
        /// after every package, so ids are available immediately and a later failure does not undo
        /// earlier saves. input.id must be a page id, since it is both the search key and the
        /// PACK_PageID of every package.
        /// </summary>
        public List<string> CreateRecursiveContainerPackage(AddInput input, int userId, DashboardContext db, int? containerParentId = null, bool onlyContainer = false)
        {
            List<string> createdPackIds = new();

            List<ContainerDto> containersAndComponents;

            //Bir Containerın paketini hazırlıyorsak sadece o containera ve alt containerlarına pack oluşturulur.
            if (onlyContainer == true)
            {
                // When containerId is given, only that container forms the top level. Otherwise
                // the children of containerParentId on page input.id are used, with null meaning
                // top-level containers.
                if (input.containerId != null)
                {
                    containersAndComponents = GetRecursiveContainersAndComponentsByContainerId(input.id, Convert.ToInt32(input.containerId));
                }
                else containersAndComponents = GetRecursiveContainersAndComponents(input.id, containerParentId);

            }
            else containersAndComponents = GetRecursiveContainersAndComponents(input.id, containerParentId);

            // An empty selection returns an empty list without saving anything.
            if (containersAndComponents.Any())
            {
                // Each container's JSON is the whole DTO including its nested SubContainers, so a
                // nested container's data appears both in its parent's package object and in its
                // own package.
                foreach (var container in containersAndComponents)
                {
                    //Container paketini oluştur
                    var containerPack = new Package()
                    {
                        PACK_CreateDate = DateTime.Now,
                        PACK_Note = input.note,
                        PACK_Status = 0,
                        PACK_Type = 6, //Container
                        PACK_UserID = userId,
                        PACK_ContainerID = container.Id,
                        PACK_PageID = input.id, //ait olduğu sayfa id
                        PACK_Object = JsonConvert.SerializeObject(container),
                    };
                    db.PACK_PACKAGE.Add(containerPack);
                    // Saving here fills containerPack.PACK_ID before it is recorded.
                    db.SaveChanges();
                    createdPackIds.Add(containerPack.PACK_ID.ToString());

                    //Containerın componentlerini oluşturuyoruz
                    foreach (var pcom in _pageComponentRepository.GetList(x => x.PCOM_PageID == container.PageId && x.PCOM_ContainerID == container.Id && x.PCOM_ParentID == null))
                    {
                        // Only the container's root components on its page are packaged directly
                        // (PCOM_ParentID null); their descendants go inside the JSON. A component
                        // whose definition is missing is skipped, with neither a package nor an
                        // error.
                        var comDetail = _componentRepository.Get(x => x.COM_ID == pcom.PCOM_ComponentID);

                        if (comDetail != null)
                        {
                            var comTypeDetail = _componentTypeRepository.Get(x => x.CMT_ID == comDetail.COM_TypeID);

                            // Built as a new object, with a Component copied from the definition
                            // and an empty subPcoms list that is filled below.
                            var pcomModel = new PageComponent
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

                            // GetRecursivePcom loads the component again through db and returns
                            // that instance with its child tree, whose children are then copied
                            // into pcomModel. If db has no row for the id, the blank result adds
                            // no children.
                            var childPcoms = GetRecursivePcom(pcom.PCOM_ID, pcomModel, db);
                            if (childPcoms.subPcoms != null)
                            {
                                pcomModel.subPcoms.AddRange(childPcoms.subPcoms);
                            }



                            // A component package records the page, container and page component
                            // ids, and holds a PcomModel built from the copied tree.
                            var pcomPack = new Package()
                            {
                                PACK_CreateDate = DateTime.Now,
                                PACK_Note = input.note,
                                PACK_Status = 0,
                                PACK_Type = 5, //Component
                                PACK_UserID = userId,
                                PACK_PcomID = pcom.PCOM_ID,
                                PACK_PageID = input.id, //ait olduğu sayfa id
                                PACK_ContainerID = container.Id,
                                PACK_Object = JsonConvert.SerializeObject(new Entities.Dtos.PPcom.PcomModel(pcomModel)),
                            };
                            db.PACK_PACKAGE.Add(pcomPack);
                            db.SaveChanges();
                            // The component package is saved before the next component, so its id
                            // follows the container's id in the returned list.
                            createdPackIds.Add(pcomPack.PACK_ID.ToString());
                        }
                    }

                    //Recursive olarak alt containerları da ekliyoruz
                    if (container.SubContainers != null && container.SubContainers.Any())
                    {
                        // Tek çağrı bu containerın tüm alt containerlarını paketler.
                        List<string> subCreatedPackIds = CreateRecursiveContainerPackage(input, userId, db, container.Id);
                        // The recursive call passes this container as the parent with
                        // onlyContainer off, so it queries the page's children by parent id again
                        // instead of reusing SubContainers, which here only decides whether to
                        // recurse. Its ids are appended after this container's component ids.
                        createdPackIds.AddRange(subCreatedPackIds);
                    }
                }
            }
            return createdPackIds;
        }

        /// <summary>
        /// Ok only when the id exists; otherwise Fail with ContentNotFound.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetPackageByIdAsync(int packageId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE.FirstOrDefaultAsync(t => t.PACK_ID == packageId);
                    if (package == null)
                    {
                        _result = DTO.Response.ServiceResult<Package>.Fail("Paket bulunamadı", Constant.Messages.ContentNotFound);
                    }
                    else
                    {
                        _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Attaches the given package as Modified, so every column is overwritten from it. If no
        /// row matches its key, SaveChangesAsync throws and the result becomes Fail.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> UpdatePackageAsync(Package package)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    context.Entry(package).State = EntityState.Modified;
                    await context.SaveChangesAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Update);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Picks the approved (status 1) package with the largest PACK_ID for the page. When there
        /// is none the result is still Ok, with null data, so callers must check the package
        /// itself. Example: approved packages 12 and 20 for page 3 give package 20.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetLastApprovedPackageByPageIdAsync(int pageId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE
                        .Where(t => t.PACK_PageID == pageId && t.PACK_Status == 1)
                        .OrderByDescending(t => t.PACK_ID)
                        .FirstOrDefaultAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same newest-approved rule as the page version, keyed on PACK_MenuID; no match is Ok with
        /// null.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetLastApprovedPackageByMenuIdAsync(int menuId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE
                        .Where(t => t.PACK_MenuID == menuId && t.PACK_Status == 1)
                        .OrderByDescending(t => t.PACK_ID)
                        .FirstOrDefaultAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same newest-approved rule keyed on PACK_FileID; no match is Ok with null.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetLastApprovedPackageByFileIdAsync(int fileId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE
                        .Where(t => t.PACK_FileID == fileId && t.PACK_Status == 1)
                        .OrderByDescending(t => t.PACK_ID)
                        .FirstOrDefaultAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same newest-approved rule keyed on PACK_SettingID; no match is Ok with null.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetLastApprovedPackageBySettingIdAsync(int settingId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE
                        .Where(t => t.PACK_SettingID == settingId && t.PACK_Status == 1)
                        .OrderByDescending(t => t.PACK_ID)
                        .FirstOrDefaultAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }

        /// <summary>
        /// Same newest-approved rule keyed on PACK_PcomID; no match is Ok with null.
        /// </summary>
        public async Task<DTO.Response.ServiceResult<Package>> GetLastApprovedPackageByPcomIdAsync(int pcomId)
        {
            DTO.Response.ServiceResult<Package> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    var package = await context.PACK_PACKAGE
                        .Where(t => t.PACK_PcomID == pcomId && t.PACK_Status == 1)
                        .OrderByDescending(t => t.PACK_ID)
                        .FirstOrDefaultAsync();
                    _result = DTO.Response.ServiceResult<Package>.Ok(package, Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Package>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Synchronous counterpart of GetMenuListAsync: every menu row, with exceptions turned into
        /// Fail.
        /// </summary>
        public DTO.Response.ServiceResult<List<Dashboard.Backend.DAL.Entity.Menu>> GetMenuList()
        {
            DTO.Response.ServiceResult<List<DAL.Entity.Menu>> _result = new();
            try
            {
                using (DAL.Data.Services.DashboardContext context = new DAL.Data.Services.DashboardContext())
                {
                    _result = DTO.Response.ServiceResult<List<DAL.Entity.Menu>>.Ok(context.MNU_MENU.ToList(), Constant.Messages.Success);
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<List<DAL.Entity.Menu>>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Synchronous counterpart of GetPageByIdAsync, with the same ContentNotFound result for a
        /// missing id.
        /// </summary>
        public DTO.Response.ServiceResult<Page> GetPageByID(int id)
        {
            DTO.Response.ServiceResult<Page> _result = new();
            try
            {
                using (DAL.Data.Services.DashboardContext context = new DAL.Data.Services.DashboardContext())
                {
                    Page? page = context.PAG_PAGE.Find(id);
                    if (page == null)
                    {
                        _result = DTO.Response.ServiceResult<Page>.Fail("Sayfa bulunamadı", Constant.Messages.ContentNotFound);
                    }
                    else
                    {
                        _result = DTO.Response.ServiceResult<Page>.Ok(page, Constant.Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Page>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Synchronous counterpart of GetPageTypeAsync.
        /// </summary>
        public DTO.Response.ServiceResult<PageType> GetPageType(int id)
        {
            DTO.Response.ServiceResult<PageType> _result = new();
            try
            {
                using (DAL.Data.Services.DashboardContext context = new DAL.Data.Services.DashboardContext())
                {
                    PageType? pageType = context.PGT_PAGE_TYPE.Find(id);
                    if (pageType == null)
                    {
                        _result = DTO.Response.ServiceResult<PageType>.Fail("Sayfa tipi bulunamadı", Constant.Messages.ContentNotFound);
                    }
                    else
                    {
                        _result = DTO.Response.ServiceResult<PageType>.Ok(pageType, Constant.Messages.Success);
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<PageType>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Synchronous twin of CommandAsync, with the same brace doubling, single transaction,
        /// rollback on failure and innermost-message reporting.
        /// </summary>
        public DTO.Response.ServiceResult<bool> Command(string script)
        {
            DTO.Response.ServiceResult<bool> _result = new();
            try
            {
                using (var context = new DashboardContext())
                {
                    using (var transaction = context.Database.BeginTransaction())
                    {
                        try
                        {
                            script = script.Replace("{", "{{").Replace("}", "}}");
                            context.Database.ExecuteSqlRaw(script);
                            context.SaveChanges();
                            transaction.Commit();
                            _result = DTO.Response.ServiceResult<bool>.Ok(true, Constant.Messages.Success);
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _result = DTO.Response.ServiceResult<bool>.Fail(DescribeException(ex), Constant.Messages.Error);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<bool>.Fail(DescribeException(ex), Constant.Messages.Error);
            }
            return _result;
        }
        /// <summary>
        /// Synchronous counterpart of GetPageContainerByIdAsync; a missing id likewise gives Ok
        /// with an empty Container.
        /// </summary>
        public DTO.Response.ServiceResult<Container> GetPageContainerByID(int id)
        {
            DTO.Response.ServiceResult<Container> _result = new();
            try
            {
                _result = DTO.Response.ServiceResult<Container>.Ok(GetRecursiveContainer(id, new Container()), Constant.Messages.Success);
            }
            catch (Exception ex)
            {
                _result = DTO.Response.ServiceResult<Container>.Fail(ex.Message, Constant.Messages.Error);
            }
            return _result;
        }
    }
}
