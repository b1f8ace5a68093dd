/*
 * Tree of side-menu links. Each item has a slug, url, title, icon, a link target that defaults to
 * "_self", a page id and child items; subMenus starts null unless set. SideMenuList starts with an
 * empty top-level list.
 */
namespace Dashboard.Backend.BLL.DTO.Components;

public class SideMenu
{
    public string slug { get; set; }
    public string url { get; set; }
    public string title { get; set; }
    public string icon { get; set; }
    public string target { get; set; } = "_self";
    public int pageid { get; set; }
    public List<SideMenu> subMenus { get; set; }
}

public class SideMenuList
{
    public List<SideMenu> side_menus { get; set; }
    public SideMenuList()
    {
        side_menus = new List<SideMenu>();
    }
}
