using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Layout
{
    /// <summary>
    /// Full layout: header, footer and popular keywords.
    /// </summary>
    public class LayoutTemplate
    {
       
        // p0 = header kısmı, p1 = footer kısmı, p2 = popüler anhtar kelimeler
    
   
        public HeaderMenu header { get; set; }
        public FooterMenu footer { get; set; }
        public List<PopularKeys> popular_keys { get; set; }
    }
}
