/*
 * Holds one menu entry: its title, text, link, icon and image, its order, its status and its link
 * attributes. Entries nest through a nullable parent id and a SubMenus collection of the same
 * type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class Menu
    {
        [Key]
        public int MNU_ID { get; set; }
        public string MNU_Title { get; set; }
        public string MNU_Description { get; set; }
        public string MNU_Url { get; set; }
        public string MNU_Icon { get; set; }
        public string MNU_Image { get; set; }
        public int MNU_Order { get; set; }
        /// <summary>
        /// Null when the entry has no parent menu.
        /// </summary>
        public int? MNU_ParentID { get; set; }
        /// <summary>
        /// 0 passive, 1 active.
        /// </summary>
        public int MNU_Status { get; set; }
        public string MNU_Slug { get; set; }
        public string MNU_Target { get; set; }
        public string MNU_Class { get; set; }
        public string MNU_Rel { get; set; }

        /// <summary>
        /// Child entries, typed as Menu, so the menu forms a tree.
        /// </summary>
        public ICollection<Menu> SubMenus { get; set; }
    }
}
