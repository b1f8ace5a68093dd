/*
 * Holds one page type: name, slug, CSS class and status, the components it allows as
 * comma-separated text, and a nullable sub-page flag.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class PageType
    {
        [Key]
        public int PGT_ID { get; set; }
        public string PGT_Name { get; set; }
        public string PGT_Slug { get; set; }
        /// <summary>
        /// Comma-separated list.
        /// </summary>
        public string PGT_Components { get; set; }
        public string PGT_CssClass { get; set; }
        public int? PGT_HasSubPage { get; set; }
        public int PGT_Status { get; set; }
    }
}
