/*
 * Holds one content page: its title and slug, its parent and sitemap-parent ids, its dates, its
 * publish and status values, its search and meta flags, its language data and its redirect
 * settings. Navigation properties link it to its parent page, its sub pages, its page components
 * and its page type. Three NotMapped properties carry values that have no column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class Page
    {
        [Key]
        public int PAG_ID { get; set; }
        public string PAG_Title { get; set; }
        public string PAG_Slug { get; set; }
        public int? PAG_TypeID { get; set; }
        public int? PAG_ParentID { get; set; }
        public int? PAG_SitemapParentID { get; set; }
        public DateTime PAG_CreateDate { get; set; }
        public DateTime? PAG_ModifyDate { get; set; }
        public DateTime? PAG_OnlineDate { get; set; }
        public DateTime? PAG_OfflineDate { get; set; }
        public int? PAG_PublishStatus { get; set; }
        public int? PAG_Status { get; set; }
        public bool? PAG_ShowInSearch { get; set; }
        public bool? PAG_ShowInSitemap { get; set; }
        public bool? PAG_MetaIndex { get; set; }
        public bool? PAG_MetaFollow { get; set; }
        public string PAG_Metatag { get; set; }
        public string PAG_Metadescription { get; set; }
        public string PAG_Metatitle { get; set; }
        public string PAG_ExtraMetaTag { get; set; }
        public string PAG_Link { get; set; }
        public string PAG_OldSlug { get; set; }
        public string PAG_Lang { get; set; }
        /// <summary>
        /// JSON array of <see cref="DTO.Page.Language"/>.
        /// </summary>
        public string PAG_Language { get; set; }
        public string PAG_CssClass { get; set; }
        public string PAG_RedirectUrl { get; set; }
        public int? PAG_Order { get; set; }
        public int? PAG_Version { get; set; }
        public int? PAG_RedirectStatusCode { get; set; }

        /// <summary>
        /// Parent page navigation; together with PageSubList it links pages into a tree through
        /// PAG_ParentID.
        /// </summary>
        public Page ParentPage { get; set; }
        public ICollection<Page> PageSubList { get; set; }
        public ICollection<PageComponent> PcomList { get; set; }
        public PageType PageType { get; set; }

        /// <summary>
        /// NotMapped keeps Entity Framework from reading or writing a column for this property and
        /// the next two. They stay null unless code sets them.
        /// </summary>
        [NotMapped]
        public string Preview { get; set; }
        [NotMapped]
        public string[] PageComponents { get; set; }
        [NotMapped]
        public int? HasSubPage { get; set; }
    }
}
