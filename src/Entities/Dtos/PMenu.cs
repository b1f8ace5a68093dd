/*
 * Maps menu entities into nested MenuModel trees and maps single models back onto entities. It
 * also builds the SQL that inserts or deletes MNU_MENU rows in a publish package. One entity
 * constructor builds the tree by following each entity's SubMenus, and the other finds children by
 * parent id in a flat list. Mapping back handles one node at a time and never writes submenus, so
 * callers must walk the tree themselves. The insert script downloads the image and defaults the
 * link target before writing the row.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Entity;
using System.Collections.Generic;
using System.Linq;

namespace Entities.Dtos
{
    /// <summary>
    /// Has no state of its own; it only groups the nested MenuModel type.
    /// </summary>
    public class PMenu
    {
        public PMenu()
        {

        }

        /// <summary>
        /// One menu node; submenus holds its children, and parentID points at the node above.
        /// </summary>
        public class MenuModel
        {
            public int id
            {
                get; set;
            }
            public string title
            {
                get; set;
            }
            public string url
            {
                get; set;
            }
            public string icon
            {
                get; set;
            }
            public string image
            {
                get; set;
            }
            public int order
            {
                get; set;
            }
            public int? parentID
            {
                get; set;
            }
            public int status
            {
                get; set;
            }
            public string slug
            {
                get; set;
            }
            public string target
            {
                get; set;
            }
            public string menuclass
            {
                get; set;
            }
            public string description
            {
                get; set;
            }
            public string rel
            {
                get; set;
            }
            /// <summary>
            /// No constructor sets this, so every model starts with true.
            /// </summary>
            public bool isPublishPackage { get; set; } = true;
            /// <summary>
            /// The parameterless constructor starts this as an empty list. The entity constructors
            /// leave it null for a menu without children, so leaves built from entities have null,
            /// not an empty list.
            /// </summary>
            public List<MenuModel>? submenus
            {
                get; set;
            }

            public MenuModel()
            {
                submenus = [];
            }

            /// <summary>
            /// Recurses through each child's own SubMenus, so the tree goes only as deep as that
            /// navigation property has been loaded. A null MNU_ParentID leaves parentID null, as a
            /// direct copy would.
            /// </summary>
            public MenuModel(Menu menu)
            {
                id = menu.MNU_ID;
                title = menu.MNU_Title;
                url = menu.MNU_Url;
                icon = menu.MNU_Icon;
                order = menu.MNU_Order;
                if (menu.MNU_ParentID.HasValue)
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
                // Materialising once lets Any() and the loop share one enumeration of the
                // navigation collection.
                var subMenusList = menu.SubMenus.ToList();
                if (subMenusList.Any())
                {
                    submenus = [];
                    foreach (var sub in subMenusList)
                    {
                        submenus.Add(new(sub));
                    }
                }
            }

            /// <summary>
            /// Each level scans all of allMenus for rows whose MNU_ParentID equals this id. For
            /// example, with A (id 1, no parent), B (id 2, parent 1) and C (id 3, parent 2), new(A,
            /// all) gives A.submenus [B], B.submenus [C] and C.submenus null. The parent links must
            /// form a tree, because recursion stops only at menus without children.
            /// </summary>
            public MenuModel(Menu menu, List<Menu> allMenus)
            {
                id = menu.MNU_ID;
                title = menu.MNU_Title;
                url = menu.MNU_Url;
                icon = menu.MNU_Icon;
                order = menu.MNU_Order;
                if (menu.MNU_ParentID.HasValue)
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
                var subMenusList = allMenus.Where(x => x.MNU_ParentID == menu.MNU_ID).ToList();
                if (subMenusList.Any())
                {
                    submenus = [];
                    foreach (var sub in subMenusList)
                    {
                        submenus.Add(new(sub, allMenus));
                    }
                }
            }

            /// <summary>
            /// Updates an existing entity in place and never touches MNU_ID or child menus. A null
            /// parentID keeps the entity's current parent, so this mapping cannot move a menu to
            /// the top level.
            /// </summary>
            public Menu MenuModelToMNU_MENU(Menu menu, MenuModel model)
            {
                menu.MNU_Title = model.title;
                menu.MNU_Url = model.url;
                menu.MNU_Target = model.target;
                menu.MNU_Status = model.status;
                menu.MNU_Slug = model.slug;
                if (model.parentID.HasValue)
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
            /// Copies the id as given and sets MNU_ParentID only when the model has one; submenus
            /// are not converted.
            /// </summary>
            public Menu NewMNU_MENUFromMenuModel(MenuModel model)
            {
                Menu menu = new()
                {
                    MNU_ID = model.id,
                    MNU_Title = model.title,
                    MNU_Url = model.url,
                    MNU_Target = model.target,
                    MNU_Status = model.status,
                    MNU_Slug = model.slug,
                    MNU_Order = model.order,
                    MNU_Image = model.image,
                    MNU_Icon = model.icon,
                    MNU_Description = model.description,
                    MNU_Class = model.menuclass,
                    MNU_Rel = model.rel
                };

                if (model.parentID.HasValue)
                {
                    menu.MNU_ParentID = model.parentID;
                }

                return menu;
            }

            /// <summary>
            /// An empty target becomes "_self". A non-empty image on the caller's model is replaced
            /// with the value FileDownloader returns, blocking the thread until the async download
            /// finishes.
            /// </summary>
            public static SqlScript InsertScriptFromMenuModel(MenuModel menu, BaseConfig? _config, ProxySetting? _proxy, RemoteServerSettings? _servers)
            {
                var target = "_self";

                if (!string.IsNullOrEmpty(menu.target))
                {
                    target = menu.target;
                }

                if (!string.IsNullOrEmpty(menu.image))
                {
                    menu.image = FileDownloader.FileDownloadForPublishAsync(menu.image, _config, _proxy, _servers).GetAwaiter().GetResult();
                }

                // Text columns go through SqlScript.TextOrNull, while id, order, parentID, status
                // and the resolved target are interpolated as they stand.
                return SqlScript.From(
                        @$"INSERT INTO [dbo].[MNU_MENU] (
                    [MNU_ID], [MNU_Title], [MNU_Description], [MNU_Url], [MNU_Icon], [MNU_Image], [MNU_Order],
                    [MNU_ParentID], [MNU_Status], [MNU_Slug], [MNU_Target], [MNU_Class], [MNU_Rel]
                    ) VALUES (
                    {menu.id}, {SqlScript.TextOrNull(menu.title)}, {SqlScript.TextOrNull(menu.description)},
                    {SqlScript.TextOrNull(menu.url)}, {SqlScript.TextOrNull(menu.icon)}, {SqlScript.TextOrNull(menu.image)},
                    {menu.order}, {menu.parentID}, {menu.status}, {SqlScript.TextOrNull(menu.slug)}, {target},
                    {SqlScript.TextOrNull(menu.menuclass)}, {SqlScript.TextOrNull(menu.rel)});");
            }

            /// <summary>
            /// A null id yields a script with no statement added. Otherwise only the row with that
            /// id is deleted, and rows whose MNU_ParentID points at it are not touched.
            /// </summary>
            public static SqlScript DeleteScriptFromMNU_MENU(int? id)
            {
                SqlScript sqlScript = new();

                if (id.HasValue)
                {
                    sqlScript.Add(@$"DELETE FROM [dbo].[MNU_MENU] WHERE [MNU_ID] = {id};");
                }

                return sqlScript;
            }
        }
    }
}
