/*
 * A menu entry that holds its children in SubMenus, so a menu tree can nest to any depth.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.DAL.DTO.Menu
{
    public class MenuDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public List<MenuDto> SubMenus { get; set; }
    }
}
