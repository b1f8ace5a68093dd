/*
 * Reads, lists, adds, copies, updates and deletes menu entries through the injected menu
 * repository. Most members catch any exception and turn it into a failed ServiceResult that
 * carries the exception message, but GetMenuBySlug and GetSubMenu return raw entities and let
 * exceptions reach the caller. Menus form a tree through MNU_ParentID: GetSubMenu and GetSubList
 * read one level of children, and Copy walks the whole subtree recursively. The async members
 * await nothing except Copy's own recursion, so their repository work runs synchronously before
 * the task is returned.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Services
{
    public class MenuService : IMenuService
    {
        private readonly IMenuRepository _menuRepository;

        public MenuService(IMenuRepository menuRepository)
        {
            _menuRepository = menuRepository;
        }

        /// <summary>
        /// A missing id gives a failure tagged Messages.ContentNotFound and a repository exception
        /// gives one tagged Messages.Error, so callers can tell the two apart.
        /// </summary>
        public async Task<ServiceResult<Menu>> GetByIdAsync(int menuId)
        {
            var result = new ServiceResult<Menu>();

            try
            {
                Menu? entity = _menuRepository.Get(x => x.MNU_ID == menuId);
                if (entity != null)
                    result = ServiceResult<Menu>.Ok(entity, Messages.Success);
                else
                    result = ServiceResult<Menu>.Fail("Menu not found.", Messages.ContentNotFound);
            }
            catch (Exception ex)
            {
                result = ServiceResult<Menu>.Fail(ex.Message, Messages.Error);
            }

            return result;
        }


        /// <summary>
        /// Synchronous twin of GetByIdAsync, with the same outcomes.
        /// </summary>
        public ServiceResult<Menu> GetById(int menuId)
        {
            var result = new ServiceResult<Menu>();

            try
            {
                var entity = _menuRepository.Get(x => x.MNU_ID == menuId);
                if (entity != null)
                    result = ServiceResult<Menu>.Ok(entity, Messages.Success);
                else
                    result = ServiceResult<Menu>.Fail("Menu not found.", Messages.ContentNotFound);
            }
            catch (Exception ex)
            {
                result = ServiceResult<Menu>.Fail(ex.Message, Messages.Error);
            }

            return result;
        }
        /// <summary>
        /// Returns null when no menu has this slug. Copy duplicates MNU_Slug unchanged, so more
        /// than one row can carry the same slug.
        /// </summary>
        public Menu? GetMenuBySlug(string slug)
        {
            return _menuRepository.Get(m => m.MNU_Slug == slug);
        }
        /// <summary>
        /// The status argument picks the filter: Passive keeps MNU_Status 0, Active keeps 1, and
        /// All or any other value applies no status filter. Rows are first sorted ascending by
        /// MNU_Order and re-sorted descending only for Desc, so orders 3, 1, 2 come back as 1, 2, 3
        /// or as 3, 2, 1. Only direct children of menu are returned, in a freshly built list.
        /// </summary>
        public List<Menu> GetSubMenu(Menu menu, Enums.Status status = Enums.Status.All, Enums.ListOrder order = Enums.ListOrder.Asc)
        {
            List<Menu> query;
            switch (status)
            {
                case Enums.Status.Passive:
                    query = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID && x.MNU_Status == 0).ToList();
                    break;
                case Enums.Status.Active:
                    query = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID && x.MNU_Status == 1).ToList();
                    break;
                default:
                    query = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID).ToList();
                    break;
            }
            var sortData = query.OrderBy(t => t.MNU_Order).ToList();
            if (order == Enums.ListOrder.Desc)
            {
                sortData = sortData.OrderByDescending(t => t.MNU_Order).ToList();
            }
            return new List<Menu>(sortData);
        }

        /// <summary>
        /// The same instance that was passed in is returned as Data.
        /// </summary>
        public async Task<ServiceResult<Menu>> Add(Menu menu)
        {
            var result = new ServiceResult<Menu>();

            try
            {
                _menuRepository.Add(menu);
                result = ServiceResult<Menu>.Ok(menu, Messages.Added);
            }
            catch (Exception ex)
            {
                result = ServiceResult<Menu>.Fail(ex.Message, Messages.Error);
            }

            return result;
        }

        public async Task<ServiceResult<Menu>> Copy(Menu item, int? parentId)
        {
            var result = new ServiceResult<Menu>();
            try
            {
                // Every field except the id and the parent is taken from item. MNU_ParentID comes
                // from the parentId argument, so the caller decides where the copy is attached.
                var newItem = new Menu
                {
                    MNU_Class = item.MNU_Class,
                    MNU_Order = item.MNU_Order,
                    MNU_ParentID = parentId,
                    MNU_Slug = item.MNU_Slug,
                    MNU_Status = item.MNU_Status,
                    MNU_Target = item.MNU_Target,
                    MNU_Title = item.MNU_Title,
                    MNU_Url = item.MNU_Url,
                    MNU_Image = item.MNU_Image,
                    MNU_Icon = item.MNU_Icon,
                    MNU_Description = item.MNU_Description
                };
                // The copy is stored before the children are read, because its MNU_ID, read after
                // Add, becomes the parent id of every copied child.
                _menuRepository.Add(newItem);
                // Children are read from the source item, not the copy, so each level copies the
                // original tree; the copy itself is left out when it sits under its source.
                IList<Menu> subMenuItems = _menuRepository.GetList(x => x.MNU_ParentID == item.MNU_ID && x.MNU_ID != newItem.MNU_ID);

                foreach (var subItem in subMenuItems)
                {
                    // Each nested call catches its own exceptions and returns a result that is not
                    // checked here, so this call still reports success for newItem even if a child
                    // copy fails.
                    await Copy(subItem, newItem.MNU_ID);
                }
                result = ServiceResult<Menu>.Ok(newItem, Messages.Success);
            }
            catch (Exception ex)
            {
                result = ServiceResult<Menu>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<bool>> Delete(Menu menu)
        {
            var result = new ServiceResult<bool>();

            try
            {
                // This method neither reads nor removes child menus itself.
                _menuRepository.Delete(menu);
                result = ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception ex)
            {
                result = ServiceResult<bool>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }

        public async Task<ServiceResult<List<Menu>>> GetList()
        {
            var result = new ServiceResult<List<Menu>>();

            try
            {
                // A null filter is passed to request the full menu list, and no ordering is
                // applied here.
                var list = _menuRepository.GetList(null);
                result = ServiceResult<List<Menu>>.Ok(list.ToList(), Messages.Success);
            }
            catch (Exception ex)
            {
                result = ServiceResult<List<Menu>>.Fail(ex.Message, Messages.Error);
            }

            return result;
        }

        public async Task<ServiceResult<List<Menu>>> GetSubList(int parentId)
        {
            var result = new ServiceResult<List<Menu>>();

            try
            {
                // Unlike GetSubMenu, this applies no status filter and no ordering.
                var list = _menuRepository.GetList(x => x.MNU_ParentID == parentId);
                result = ServiceResult<List<Menu>>.Ok(list.ToList(), Messages.Success);
            }
            catch (Exception ex)
            {
                result = ServiceResult<List<Menu>>.Fail(ex.Message, Messages.Error);
            }

            return result;
        }

        public async Task<ServiceResult<Menu>> Update(Menu menu)
        {
            var result = new ServiceResult<Menu>();

            try
            {
                // Returns the passed menu as Data once the repository call completes.
                _menuRepository.Update(menu);
                result = ServiceResult<Menu>.Ok(menu, Messages.Update);
            }
            catch (Exception ex)
            {
                result = ServiceResult<Menu>.Fail(ex.Message, Messages.Error);
            }
            return result;
        }
    }
}
