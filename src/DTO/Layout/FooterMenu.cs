using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Layout
{
    public class FooterMenu
    {
        // p0 = yüklenen logo listesi, p1 = footer menü listesi, p2 = copy right bilgisi
       
       
        public List<DAL.DTO.Menu.MenuDto> logos { get; set; }
        public List<DAL.DTO.Menu.MenuDto> footer_menu { get; set; }
        public string copyright { get; set; }
    }
}
