using Dashboard.Backend.DAL.DTO.Menu;
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Layout
{
    /// <summary>
    /// Header data: one logo entry and the menu list.
    /// </summary>
    public class HeaderMenu
    {
       
        // p0 = logo dto, p1 = menü listesi 
       
        public MenuDto logo { get; set; }
        public List<MenuDto> menu { get; set; }
    }
}
