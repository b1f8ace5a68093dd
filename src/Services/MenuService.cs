/*
 * Fetches, adds, updates, deletes and copies navigation menus through a menu repository. Each
 * menu's MNU_ParentID links it to its parent, so the menus form a tree. Most methods return a
 * ServiceResult: on success it carries the entity and a Messages constant, and if the repository
 * throws it carries the exception text with Messages.Error. Copy walks the tree recursively.
 * GetSubMenu and GetSubList each read only one level of children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Enums;

namespace Dashboard.Backend.BLL.Services
{
    public class MenuService : IMenuService
    {
        private readonly IMenuRepository _menuRepository;

        public MenuService(IMenuRepository menuRepository)
        {
            this._menuRepository = menuRepository;
        }

        public async Task<ServiceResult<Menu>> GetByIdAsync(int menuId)
        {
            ServiceResult<Menu> response = new ServiceResult<Menu>();
            try
            {
                // Task.FromResult does not make the lookup asynchronous: the repository query runs
                // synchronously on the calling thread, and its finished result is then wrapped in
                // a completed task.
                Menu item = await Task.FromResult(_menuRepository.Get(x => x.MNU_ID == menuId));

                // A missing menu is returned as a failure tagged Messages.ContentNotFound, not as
                // a success with null data, so callers can tell a missing menu from an error by
                // the message constant.
                if (item != null)
                {
                    response = ServiceResult<Menu>.Ok(item, Messages.Success);
                }
                else
                {
                    response = ServiceResult<Menu>.Fail("Menu not found.", Messages.ContentNotFound);
                }
            }
            catch (Exception e)
            {
                response = ServiceResult<Menu>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        /// <summary>
        /// Gives the same lookup and result shape as GetByIdAsync, for callers that cannot await.
        /// </summary>
        public ServiceResult<Menu> GetById(int menuId)
        {
            ServiceResult<Menu> response = new ServiceResult<Menu>();
            try
            {
                Menu item = _menuRepository.Get(x => x.MNU_ID == menuId);

                if (item != null)
                {
                    response = ServiceResult<Menu>.Ok(item, Messages.Success);
                }
                else
                {
                    response = ServiceResult<Menu>.Fail("Menu not found.", Messages.ContentNotFound);
                }
            }
            catch (Exception e)
            {
                response = ServiceResult<Menu>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        /// <summary>
        /// Returns the bare entity with no ServiceResult wrapper and no exception handling, so
        /// repository errors reach the caller directly.
        /// </summary>
        public Menu GetMenuBySlug(string slug)
        {
            return _menuRepository.Get(m => m.MNU_Slug == slug);
        }

        public List<Menu> GetSubMenu(Menu menu, Enums.Status status = Enums.Status.All,
            Enums.ListOrder order = Enums.ListOrder.Asc)
        {
            IEnumerable<Menu> menus;

            // Only Inactive and Active add a condition, comparing MNU_Status with the enum's
            // integer value. All, and any other value, falls to the default branch and returns
            // every direct child.
            switch (status)
            {
                case Enums.Status.Inactive:
                    menus = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID && x.MNU_Status == (int)Enums.Status.Inactive).ToList();
                    break;
                case Enums.Status.Active:
                    menus = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID && x.MNU_Status == (int)Enums.Status.Active).ToList();
                    break;
                default:
                    menus = _menuRepository.GetList(x => x.MNU_ParentID == menu.MNU_ID).ToList();
                    break;
            }

            // Children are sorted ascending by MNU_Order and, for Desc, re-sorted descending. For
            // example, orders 3, 1, 2 come back as 1, 2, 3 for Asc and 3, 2, 1 for Desc.
            var result = menus.OrderBy(t => t.MNU_Order).ToList();
            if (order == Enums.ListOrder.Desc)
            {
                result = result.OrderByDescending(t => t.MNU_Order).ToList();
            }

            return new List<Menu>(result);
        }

        #region CRUD Functions
        public async Task<ServiceResult<Menu>> Add(Menu menu)
        {
            ServiceResult<Menu> response = new ServiceResult<Menu>();
            try
            {
                // The caller's own instance is returned as data, not a fresh read.
                _menuRepository.Add(menu);
                response = ServiceResult<Menu>.Ok(menu, Messages.Added);
            }
            catch (Exception e)
            {
                response = ServiceResult<Menu>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        /// <summary>
        /// Copies a menu and its whole subtree. A new Menu is built field by field with
        /// MNU_ParentID set to parentId, so a null parentId makes the copy a root. Each direct
        /// child of the source is then copied recursively under the new menu. The slug is copied
        /// unchanged, so the source and the copy share the same MNU_Slug.
        /// </summary>
        public async Task<ServiceResult<Menu>> Copy(Menu item, int? parentId)
        {
            ServiceResult<Menu> response = new ServiceResult<Menu>();
            try
            {
                // MNU_ID is left at its default, so the source's identity is not reused.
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
                _menuRepository.Add(newItem);

                // The new copy is left out, so a copy placed under its own source is not copied
                // again.
                var items = _menuRepository.GetList(x => x.MNU_ParentID == item.MNU_ID && x.MNU_ID != newItem.MNU_ID);

                foreach (var menu in items)
                {
                    // Child copies are parented to newItem.MNU_ID, so the ID set during Add must
                    // already be on newItem for the subtree to attach to the copy.
                    await Copy(menu, newItem.MNU_ID);
                }

                response = ServiceResult<Menu>.Ok(newItem, Messages.Success);
            }
            catch (Exception e)
            {
                response = ServiceResult<Menu>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        public async Task<ServiceResult<bool>> Delete(Menu menu)
        {
            ServiceResult<bool> response = new ServiceResult<bool>();
            try
            {
                // Only this menu is passed to the repository; this method does not touch its child
                // menus.
                _menuRepository.Delete(menu);
                response = ServiceResult<bool>.Ok(true, Messages.Delete);
            }
            catch (Exception e)
            {
                response = ServiceResult<bool>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        public async Task<ServiceResult<List<Menu>>> GetList()
        {
            ServiceResult<List<Menu>> response = new ServiceResult<List<Menu>>();
            try
            {
                // Returns menus at every level, unsorted and unfiltered. ToList runs inside the
                // try, so an error while materialising becomes a failed result.
                response = ServiceResult<List<Menu>>.Ok(
                    _menuRepository.GetList().ToList(), Messages.Success);
            }
            catch (Exception e)
            {
                response = ServiceResult<List<Menu>>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        public async Task<ServiceResult<List<Menu>>> GetSubList(int parentId)
        {
            ServiceResult<List<Menu>> response = new ServiceResult<List<Menu>>();
            try
            {
                // Unlike GetSubMenu, this applies no status filter or ordering. A parent with no
                // children gives a successful empty list.
                response = ServiceResult<List<Menu>>.Ok(
                    _menuRepository.GetList(x => x.MNU_ParentID == parentId).ToList(), Messages.Success);
            }
            catch (Exception e)
            {
                response = ServiceResult<List<Menu>>.Fail(e.Message, Messages.Error);
            }

            return response;
        }

        public async Task<ServiceResult<Menu>> Update(Menu menu)
        {
            ServiceResult<Menu> response = new ServiceResult<Menu>();
            try
            {
                _menuRepository.Update(menu);
                response = ServiceResult<Menu>.Ok(menu, Messages.Update);
            }
            catch (Exception e)
            {
                response = ServiceResult<Menu>.Fail(e.Message, Messages.Error);
            }

            return response;
        }
        #endregion
    }
}
