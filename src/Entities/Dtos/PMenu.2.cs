/*
 * Maps menu rows between the data-layer Menu entity and a MenuModel tree, and turns a model into
 * SQL Server INSERT or DELETE text for a publish package. A tree is built recursively, either from
 * each Menu's SubMenus collection or from one flat list matched on parent id. Both routes leave
 * submenus null on a node without children. Writing back copies scalar fields only and never
 * touches children. Building the INSERT first downloads the image and stores the downloader's
 * result in the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;

namespace Entities.Dtos
{
    public class PMenu
    {
        public PMenu() { }
        public class MenuModel
        {
            public int id { get; set; }
            public string title { get; set; }
            public string url { get; set; }
            public string icon { get; set; }
            public string image { get; set; }
            public int order { get; set; }
            public int? parentID { get; set; }
            public int status { get; set; }
            public string slug { get; set; }
            public string target { get; set; }
            public string menuclass { get; set; }
            public string description { get; set; }
            public string rel { get; set; }
            public bool isPublishPackage { get; set; } = true;
            /// <summary>
            /// Null on leaf nodes built from an entity, because only the parameterless constructor
            /// starts it as an empty list; readers must handle null.
            /// </summary>
            public List<MenuModel> submenus { get; set; }

            public MenuModel()
            {
                submenus = new List<MenuModel>();
            }
            public MenuModel(Menu menu)
            {
                id = menu.MNU_ID;
                title = menu.MNU_Title;
                url = menu.MNU_Url;
                icon = menu.MNU_Icon;
                order = menu.MNU_Order;

                // Copied only when set. Skipping it leaves parentID at its default null, the same
                // result a plain assignment would give.
                if (menu.MNU_ParentID != null)
                {
                    parentID = menu.MNU_ParentID;
                }

                status = menu.MNU_Status;
                slug = menu.MNU_Slug;
                target = menu.MNU_Target;
                menuclass = menu.MNU_Class;
                image = menu.MNU_Image;
                description = menu.MNU_Description;
                rel = menu.MNU_Rel;

                // Walks the entity's own child collection, which must be non-null, recursing once
                // per nesting level; children keep that collection's order, not MNU_Order.
                var subMenuList = menu.SubMenus.ToList();

                if (subMenuList.Any())
                {
                    submenus = new List<MenuModel>();
                    foreach (var subMenu in subMenuList)
                    {
                        submenus.Add(new MenuModel(subMenu));
                    }
                }
            }
            /// <summary>
            /// Builds the tree from a flat list: every node scans all of allMenus for rows whose
            /// parent id equals its id, so n menus cost about n² comparisons. Parent ids must form
            /// a tree; a row that is its own parent, or any cycle, recurses until the stack
            /// overflows.
            /// </summary>
            public MenuModel(Menu menu, List<Menu> allMenus)
            {
                id = menu.MNU_ID;
                title = menu.MNU_Title;
                url = menu.MNU_Url;
                icon = menu.MNU_Icon;
                order = menu.MNU_Order;

                if (menu.MNU_ParentID != null)
                {
                    parentID = menu.MNU_ParentID;
                }

                status = menu.MNU_Status;
                slug = menu.MNU_Slug;
                target = menu.MNU_Target;
                menuclass = menu.MNU_Class;
                image = menu.MNU_Image;
                description = menu.MNU_Description;
                rel = menu.MNU_Rel;

                // Rows with a null parent never match here, so top-level menus appear only where
                // the caller starts them; children follow allMenus order.
                var subMenuList = allMenus.Where(x => x.MNU_ParentID == menu.MNU_ID).ToList();

                if (subMenuList.Any())
                {
                    submenus = new List<MenuModel>();
                    foreach (var subMenu in subMenuList)
                    {
                        submenus.Add(new MenuModel(subMenu, allMenus));
                    }
                }
            }

            /// <summary>
            /// Updates the given entity from the given model and returns it. The id and the
            /// children are left untouched, and the instance it is called on is not used.
            /// </summary>
            public Menu MenuModelToMNU_MENU(Menu menu, MenuModel model)
            {
                menu.MNU_Title = model.title;
                menu.MNU_Url = model.url;
                menu.MNU_Target = model.target;
                menu.MNU_Status = model.status;
                menu.MNU_Slug = model.slug;
                // A null parentID leaves the entity's current parent in place, so this method
                // cannot move a menu to the top level.
                if (model.parentID != null)
                {
                    menu.MNU_ParentID = model.parentID;
                }
                menu.MNU_Order = model.order;
                menu.MNU_Image = model.image;
                menu.MNU_Icon = model.icon;
                menu.MNU_Description = model.description;
                menu.MNU_Class = model.menuclass;
                menu.MNU_Rel = model.rel;
                return menu;
            }
            /// <summary>
            /// Unlike the update method, this also copies the id; a null parentID leaves the new
            /// Menu's parent as it was created.
            /// </summary>
            public Menu NewMNU_MENUFromMenuModel(MenuModel model)
            {
                Menu menu = new Menu();
                menu.MNU_ID = model.id;
                menu.MNU_Title = model.title;
                menu.MNU_Url = model.url;
                menu.MNU_Target = model.target;
                menu.MNU_Status = model.status;
                menu.MNU_Slug = model.slug;
                if (model.parentID != null)
                {
                    menu.MNU_ParentID = model.parentID;
                }
                menu.MNU_Order = model.order;
                menu.MNU_Image = model.image;
                menu.MNU_Icon = model.icon;
                menu.MNU_Description = model.description;
                menu.MNU_Class = model.menuclass;
                menu.MNU_Rel = model.rel;
                return menu;
            }
            public static string InsertScriptFromMenuModel(MenuModel menu, BaseConfig _config, ProxyConfig _proxy)
            {
                // A null parent becomes the bare SQL NULL keyword; otherwise the number goes in
                // unquoted.
                string parentID = "NULL";
                if (menu.parentID != null)
                {
                    parentID = menu.parentID.ToString();
                }
                // An empty target falls back to _self, so MNU_Target is always written as a
                // literal, never NULL.
                string target = "_self";
                if (!string.IsNullOrEmpty(menu.target))
                {
                    target = menu.target;
                }

                if (!string.IsNullOrEmpty(menu.image))
                {
                    // Blocks until the download ends and replaces the model's image with the
                    // result, so the caller's model is changed and the INSERT carries the returned
                    // value.
                    menu.image = FileDownloader.FileDownloadForPublishAsync(menu.image, _config, _proxy).GetAwaiter().GetResult();
                }

                // Values follow the column list one by one. Text columns become NULL when null or
                // empty, otherwise N'...' with single quotes doubled; order, parent and status go
                // in unquoted. For example, a title it's with no parent gives N'it''s' and NULL in
                // those two slots.
                return $"INSERT INTO [dbo].[MNU_MENU] (" +
                                                      $"[MNU_ID], " +
                                                      $"[MNU_Title], " +
                                                      $"[MNU_Description], " +
                                                      $"[MNU_Url], " +
                                                      $"[MNU_Icon], " +
                                                      $"[MNU_Image], " +
                                                      $"[MNU_Order], " +
                                                      $"[MNU_ParentID]," +
                                                      $" [MNU_Status]," +
                                                      $" [MNU_Slug], " +
                                                      $"[MNU_Target]," +
                                                      $" [MNU_Class]," +
                                                      $" [MNU_Rel]" +
                                                      $") VALUES ({menu.id}, " +
                                                      $"{(!string.IsNullOrEmpty(menu.title) ? "N'" + menu.title.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{(!string.IsNullOrEmpty(menu.description) ? "N'" + menu.description.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{(!string.IsNullOrEmpty(menu.url) ? "N'" + menu.url.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{(!string.IsNullOrEmpty(menu.icon) ? "N'" + menu.icon.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{(!string.IsNullOrEmpty(menu.image) ? "N'" + menu.image.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{menu.order}," +
                                                      $"{parentID}," +
                                                      $" {menu.status}," +
                                                      $"{(!string.IsNullOrEmpty(menu.slug) ? "N'" + menu.slug.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"N'{target.Replace("'", "''")}'," +
                                                      $"{(!string.IsNullOrEmpty(menu.menuclass) ? "N'" + menu.menuclass.Replace("'", "''") + "'" : "NULL")}," +
                                                      $"{(!string.IsNullOrEmpty(menu.rel) ? "N'" + menu.rel.Replace("'", "''") + "'" : "NULL")});";
            }
            /// <summary>
            /// A null id gives an empty string instead of a DELETE statement.
            /// </summary>
            public static string DeleteScriptFromMNU_MENU(int? id)
            {
                string query = "";
                if (id != null)
                {
                    query = $"DELETE FROM [dbo].[MNU_MENU] WHERE [MNU_ID] = {id};";
                }
                return query;
            }
        }
    }
}
