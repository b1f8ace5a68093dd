/*
 * Maps page and page-type database entities into flat models, and turns those models back into
 * literal T-SQL INSERT and UPDATE statements for the PAG_PAGE and PGT_PAGE_TYPE tables. The entity
 * constructors copy columns, double single quotes in some text fields, format dates as "yyyy-MM-dd
 * HH:mm:ss" strings and parse the language JSON column into a list. The static query builders then
 * read a model and splice each value into the SQL text. They write NULL for empty strings and for
 * missing nullable values. Quote doubling is split between the two stages: fields doubled in a
 * constructor are spliced as they are, and the rest go through EscapeQuote when the query is
 * built. So a model built from an entity has each value doubled once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Backend.DAL.DTO.Page;
using Newtonsoft.Json;
using DAL = Dashboard.Backend.DAL;

namespace Entities.Dtos
{
    /// <summary>
    /// Outer holder for the two nested models and the shared EscapeQuote helper that both query
    /// builders call.
    /// </summary>
    public class PPage
    {
        public PPage() { }

        /// <summary>
        /// Doubles every single quote so the value can sit inside an N'...' literal, e.g. O'Brien
        /// becomes O''Brien. A null input gives null back, and the builders only call it after
        /// their own empty checks, except for createDate.
        /// </summary>
        private static string EscapeQuote(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Flat, string-friendly copy of one PAG_PAGE row together with its page type, used as
        /// input to UpdatePageQuery and AddPageQuery.
        /// </summary>
        public class PageModel
        {
            public int id { get; set; }
            public string title { get; set; }
            public string slug { get; set; }
            public int typeId { get; set; }
            public int? parentId { get; set; }
            public int? sitemapParentId { get; set; }
            public string metaDescription { get; set; }
            public string metaTag { get; set; }
            public string metaTitle { get; set; }
            public string metaExtraTag { get; set; }
            public string link { get; set; }
            public string oldSlug { get; set; }
            public string cssClass { get; set; }
            public string lang { get; set; }
            public int order { get; set; }
            public int version { get; set; }
            public int? publishStatus { get; set; }
            /// <summary>
            /// The date fields hold text, not DateTime, because the builders paste them straight
            /// into CAST(N'...' AS DateTime). An empty or null value becomes NULL, except
            /// createDate.
            /// </summary>
            public string onlineDate { get; set; }
            public string offlineDate { get; set; }
            public int status { get; set; }
            public string createDate { get; set; }
            public string redirectUrl { get; set; }
            public int? redirectStatusCode { get; set; }
            public bool? showinsearch { get; set; }
            public bool? showinsitemap { get; set; }
            public bool? metaindex { get; set; }
            public bool? metafollow { get; set; }
            /// <summary>
            /// Defaults to true, and neither query builder writes it to the database.
            /// </summary>
            public bool isPublishPackage { get; set; } = true;
            /// <summary>
            /// Starts with an empty PageTypeModel so typeModel is never null. Text fields set by
            /// hand here have no quotes doubled, although the builders assume title, metaTag,
            /// metaDescription, metaTitle, metaExtraTag and cssClass already are.
            /// </summary>
            public PageModel()
            {
                typeModel = new PageTypeModel();
            }

            /// <summary>
            /// Builds the model from a page plus a separately supplied page type, for callers that
            /// did not load the page's PageType navigation.
            /// </summary>
            public PageModel(DAL.Entity.Page page,DAL.Entity.PageType pageType)
            {
                typeModel = new PageTypeModel(pageType);

                id = page.PAG_ID;
                // PAG_TypeID is nullable on the entity, and .Value throws
                // InvalidOperationException when it is null, so only pages with a type can be
                // mapped.
                typeId = page.PAG_TypeID.Value;
                parentId = page.PAG_ParentID;
                sitemapParentId = page.PAG_SitemapParentID;
                title = page.PAG_Title;
                // Doubling happens here rather than in the builders, which splice title unescaped.
                // For example, a title of Bob's is stored as Bob''s and written as N'Bob''s',
                // which SQL reads back as Bob's.
                if (!string.IsNullOrEmpty(title) && title.Contains("'"))
                {
                    title = title.Replace("'", "''");
                }
                slug = page.PAG_Slug;
                oldSlug = page.PAG_OldSlug;
                metaDescription = page.PAG_Metadescription;

                if (!string.IsNullOrEmpty(metaDescription) && metaDescription.Contains("'"))
                {
                    metaDescription = metaDescription.Replace("'", "''");
                }
                metaTag = page.PAG_Metatag;
                if (!string.IsNullOrEmpty(metaTag) && metaTag.Contains("'"))
                {
                    metaTag = metaTag.Replace("'", "''");
                }
                metaTitle = page.PAG_Metatitle;
                if (!string.IsNullOrEmpty(metaTitle) && metaTitle.Contains("'"))
                {
                    metaTitle = metaTitle.Replace("'", "''");
                }
                metaExtraTag = page.PAG_ExtraMetaTag;
                if (!string.IsNullOrEmpty(metaExtraTag) && metaExtraTag.Contains("'"))
                {
                    metaExtraTag = metaExtraTag.Replace("'", "''");
                }
                link = page.PAG_Link;
                cssClass = page.PAG_CssClass;

                if (!string.IsNullOrEmpty(cssClass) && cssClass.Contains("'"))
                {
                    cssClass = cssClass.Replace("'", "''");
                }
                // Bad JSON in PAG_Language is swallowed, and languages keeps its empty default. A
                // column holding the JSON text null deserializes to null, which is why the
                // builders test languages for null.
                try
                {
                    if (page.PAG_Language != null)
                        languages = JsonConvert.DeserializeObject<List<DAL.DTO.Page.Language>>(page.PAG_Language);
                }
                catch { }
                lang = page.PAG_Lang;
                // Formatted with an explicit pattern so that CAST(... AS DateTime) in the builders
                // gets the same layout back.
                if (page.PAG_OnlineDate.HasValue) onlineDate = page.PAG_OnlineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                if (page.PAG_OfflineDate.HasValue) offlineDate = page.PAG_OfflineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                createDate = page.PAG_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
                // Missing order, version and status leave the int defaults of 0, so a null in the
                // database comes back out as 0 rather than NULL.
                if (page.PAG_Order.HasValue) order = page.PAG_Order.Value;
                if (page.PAG_Version.HasValue) version = page.PAG_Version.Value;
                if (page.PAG_Status.HasValue) status = page.PAG_Status.Value;

                publishStatus = page.PAG_PublishStatus;
                showinsearch = page.PAG_ShowInSearch;
                redirectUrl = page.PAG_RedirectUrl;
                metaindex = page.PAG_MetaIndex;
                metafollow = page.PAG_MetaFollow;
                showinsitemap = page.PAG_ShowInSitemap;
                redirectStatusCode = page.PAG_RedirectStatusCode;
                sitemapParentId = page.PAG_SitemapParentID;
            }

            /// <summary>
            /// Same mapping as the two-argument constructor, but the type comes from the page's own
            /// PageType navigation property, which must be loaded.
            /// </summary>
            public PageModel(DAL.Entity.Page page)
            {
                // PageTypeModel reads type.PGT_ID directly, so a null PageType here throws
                // NullReferenceException.
                typeModel = new PageTypeModel(page.PageType);

                id = page.PAG_ID;
                typeId = page.PAG_TypeID.Value;
                parentId = page.PAG_ParentID;
                title = page.PAG_Title;
                if (!string.IsNullOrEmpty(title) && title.Contains("'"))
                {
                    title = title.Replace("'", "''");
                }
                slug = page.PAG_Slug;
                oldSlug = page.PAG_OldSlug;
                metaDescription = page.PAG_Metadescription;

                if (!string.IsNullOrEmpty(metaDescription) && metaDescription.Contains("'"))
                {
                    metaDescription = metaDescription.Replace("'", "''");
                }
                metaTag = page.PAG_Metatag;
                if (!string.IsNullOrEmpty(metaTag) && metaTag.Contains("'"))
                {
                    metaTag = metaTag.Replace("'", "''");
                }
                metaTitle = page.PAG_Metatitle;
                if (!string.IsNullOrEmpty(metaTitle) && metaTitle.Contains("'"))
                {
                    metaTitle = metaTitle.Replace("'", "''");
                }
                metaExtraTag = page.PAG_ExtraMetaTag;

                if (!string.IsNullOrEmpty(metaExtraTag) && metaExtraTag.Contains("'"))
                {
                    metaExtraTag = metaExtraTag.Replace("'", "''");
                }
                link = page.PAG_Link;
                cssClass = page.PAG_CssClass;
                if (!string.IsNullOrEmpty(cssClass) && cssClass.Contains("'"))
                {
                    cssClass = cssClass.Replace("'", "''");
                }
                try
                {
                    if (page.PAG_Language != null)
                        languages = JsonConvert.DeserializeObject<List<DAL.DTO.Page.Language>>(page.PAG_Language);
                }
                catch { }
                lang = page.PAG_Lang;
                if (page.PAG_OnlineDate.HasValue) onlineDate = page.PAG_OnlineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                if (page.PAG_OfflineDate.HasValue) offlineDate = page.PAG_OfflineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                createDate = page.PAG_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");
                if (page.PAG_Order.HasValue) order = page.PAG_Order.Value;
                if (page.PAG_Version.HasValue) version = page.PAG_Version.Value;
                if (page.PAG_Status.HasValue) status = page.PAG_Status.Value;

                publishStatus = page.PAG_PublishStatus;
                redirectUrl = page.PAG_RedirectUrl;
                showinsearch = page.PAG_ShowInSearch;
                metaindex = page.PAG_MetaIndex;
                metafollow = page.PAG_MetaFollow;
                showinsitemap = page.PAG_ShowInSitemap;
                redirectStatusCode = page.PAG_RedirectStatusCode;
                sitemapParentId = page.PAG_SitemapParentID;
            }

            public PageTypeModel typeModel { get; set; }

            /// <summary>
            /// Initialised to an empty list, so a model built with the parameterless constructor
            /// serializes as NULL, not as an empty JSON array.
            /// </summary>
            public List<DAL.DTO.Page.Language> languages { get; set; } = new List<DAL.DTO.Page.Language>();

            /// <summary>
            /// Returns one UPDATE statement for the row whose PAG_ID equals model.id. It returns an
            /// empty string when the model is null or its id is 0, so callers must treat an empty
            /// result as nothing to run.
            /// </summary>
            public static string UpdatePageQuery(PageModel model)
            {
                string query = string.Empty;
                if (model != null && model.id != 0)
                {
                    var languages = "";
                    // An empty or null list leaves languages as an empty string, which the SET
                    // clause turns into NULL rather than "[]".
                    if (model.languages != null && model.languages.Any())
                    {
                        languages = JsonConvert.SerializeObject(model.languages);
                    }
                    // Each nullable column follows the same pattern: a value if present, otherwise
                    // the bare keyword NULL. Booleans become 1 or 0, nullable ints are written as
                    // plain numbers, and non-nullable ints are written even when 0. For example,
                    // parentId 7 gives [PAG_ParentID] = 7, and a null parentId gives
                    // [PAG_ParentID] = NULL.
                    query =
                    $"UPDATE [dbo].[PAG_PAGE] " +
                    $"SET [PAG_Title] = {(!string.IsNullOrEmpty(model.title) ? "N'" + model.title + "'" : "NULL")}, " +
                    $"[PAG_Slug] = {(!string.IsNullOrEmpty(model.slug) ? "N'" + EscapeQuote(model.slug) + "'" : "NULL")}, " +
                    $"[PAG_TypeID] = {model.typeId}," +
                    $"[PAG_CreateDate] = CAST(N'{EscapeQuote(model.createDate)}' AS DateTime), " +
                    $"[PAG_OnlineDate] = {(!string.IsNullOrEmpty(model.onlineDate) ? "CAST(N'" + EscapeQuote(model.onlineDate) + "' AS DateTime)" : "NULL")}, " +
                    $"[PAG_OfflineDate] = {(!string.IsNullOrEmpty(model.offlineDate) ? "CAST(N'" + EscapeQuote(model.offlineDate) + "' AS DateTime)" : "NULL")}, " +
                    $"[PAG_PublishStatus] ={(model.publishStatus.HasValue ? model.publishStatus.Value.ToString() : "NULL")}, " +
                    $"[PAG_Status] = {model.status}, " +
                    $"[PAG_ShowInSearch] = {(model.showinsearch.HasValue ? (model.showinsearch.Value ? "1" : "0") : "NULL")}, " +
                    $"[PAG_ShowInSitemap] = {(model.showinsitemap.HasValue ? (model.showinsitemap.Value ? "1" : "0") : "NULL")}, " +
                    $"[PAG_MetaIndex] = {(model.metaindex.HasValue ? (model.metaindex.Value ? "1" : "0") : "NULL")}, " +
                    $"[PAG_MetaFollow] = {(model.metafollow.HasValue ? (model.metafollow.Value ? "1" : "0") : "NULL")}, " +
                    $"[PAG_ParentID] = {(model.parentId != null ? model.parentId : "NULL")}," +
                    $"[PAG_SitemapParentID] = {(model.sitemapParentId != null ? model.sitemapParentId : "NULL")}," +
                    $"[PAG_RedirectStatusCode] = {(model.redirectStatusCode != null ? model.redirectStatusCode : "NULL")}," +
                    $"[PAG_RedirectUrl] = {(!string.IsNullOrEmpty(model.redirectUrl) ? "N'" + EscapeQuote(model.redirectUrl) + "'" : "NULL")}, " +
                    $"[PAG_Metatag] = {(!string.IsNullOrEmpty(model.metaTag) ? "N'" + model.metaTag + "'" : "NULL")}," +
                    $"[PAG_Metadescription] = {(!string.IsNullOrEmpty(model.metaDescription) ? "N'" + model.metaDescription + "'" : "NULL")}," +
                    $"[PAG_Metatitle] =  {(!string.IsNullOrEmpty(model.metaTitle) ? "N'" + model.metaTitle + "'" : "NULL")}," +
                    $"[PAG_Link] ={(!string.IsNullOrEmpty(model.link) ? "N'" + EscapeQuote(model.link) + "'" : "NULL")}," +
                    $"[PAG_Order] = {model.order}," +
                    $"[PAG_Language] ={(!string.IsNullOrEmpty(languages) ? "N'" + EscapeQuote(languages) + "'" : "NULL")}, " +
                    $"[PAG_Version] = {model.version}," +
                    $"[PAG_OldSlug] = {(!string.IsNullOrEmpty(model.oldSlug) ? "N'" + EscapeQuote(model.oldSlug) + "'" : "NULL")}, " +
                    $"[PAG_Lang] =  {(!string.IsNullOrEmpty(model.lang) ? "N'" + EscapeQuote(model.lang) + "'" : "NULL")}, " +
                    $"[PAG_CssClass] =  {(!string.IsNullOrEmpty(model.cssClass) ? "N'" + model.cssClass + "'" : "NULL")}, " +
                    $"[PAG_ExtraMetaTag] ={(!string.IsNullOrEmpty(model.metaExtraTag) ? "N'" + model.metaExtraTag + "'" : "NULL")} " +
                    $"WHERE [PAG_ID] = {model.id};";
                }
                return query;
            }

            /// <summary>
            /// Returns an INSERT that supplies PAG_ID explicitly from model.id, so the caller
            /// decides the key and an id of 0 is inserted as 0. A null model gives an empty string.
            /// </summary>
            public static string AddPageQuery(PageModel model)
            {
                string query = string.Empty;
                if (model != null)
                {
                    var languages = "";
                    if (model.languages != null && model.languages.Any())
                    {
                        languages = JsonConvert.SerializeObject(model.languages);
                    }
                    // The column list and the VALUES list are matched only by position. Adding,
                    // removing or reordering a column means changing both lists at the same index,
                    // or values land in the wrong columns.
                    query =
                        $"INSERT INTO [dbo].[PAG_PAGE] (" +
                        $" [PAG_ID]," +
                        $" [PAG_Title]," +
                        $" [PAG_Slug]," +
                        $" [PAG_TypeID]," +
                        $" [PAG_CreateDate]," +
                        $" [PAG_OnlineDate]," +
                        $" [PAG_OfflineDate], " +
                        $" [PAG_PublishStatus]," +
                        $" [PAG_Status]," +
                        $" [PAG_ShowInSearch]," +
                        $" [PAG_ShowInSitemap]," +
                        $" [PAG_MetaIndex]," +
                        $" [PAG_MetaFollow]," +
                        $" [PAG_ParentID]," +
                        $" [PAG_SitemapParentID]," +
                        $" [PAG_Metatag]," +
                        $" [PAG_Metadescription]," +
                        $" [PAG_Link]," +
                        $" [PAG_Metatitle]," +
                        $" [PAG_Order]," +
                        $" [PAG_RedirectStatusCode]," +
                        $" [PAG_Language]," +
                        $" [PAG_Version]," +
                        $" [PAG_OldSlug]," +
                        $" [PAG_Lang]," +
                        $" [PAG_CssClass]," +
                        $" [PAG_RedirectUrl]," +
                        $" [PAG_ExtraMetaTag]" +
                        $") VALUES( " +
                        $"{model.id}, " +
                        $"{(!string.IsNullOrEmpty(model.title) ? "N'" + model.title + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.slug) ? "N'" + EscapeQuote(model.slug) + "'" : "NULL")}, " +
                        $"{model.typeId}, " +
                        $"CAST(N'{EscapeQuote(model.createDate)}' AS DateTime), " +
                        $"{(!string.IsNullOrEmpty(model.onlineDate) ? "CAST(N'" + EscapeQuote(model.onlineDate) + "' AS DateTime)" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.offlineDate) ? "CAST(N'" + EscapeQuote(model.offlineDate) + "' AS DateTime)" : "NULL")}, " +
                        $"{(model.publishStatus.HasValue ? model.publishStatus.Value.ToString() : "NULL")}, " +
                        $"{model.status}, " +
                        $"{(model.showinsearch.HasValue ? (model.showinsearch.Value ? "1" : "0") : "NULL")}, " +
                        $"{(model.showinsitemap.HasValue ? (model.showinsitemap.Value ? "1" : "0") : "NULL")}, " +
                        $"{(model.metaindex.HasValue ? (model.metaindex.Value ? 1 : 0) : "NULL")}, " +
                        $"{(model.metafollow.HasValue ? (model.metafollow.Value ? 1 : 0) : "NULL")}, " +
                        $"{(model.parentId != null ? model.parentId : "NULL")}, " +
                        $"{(model.sitemapParentId != null ? model.sitemapParentId : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.metaTag) ? "N'" + model.metaTag + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.metaDescription) ? "N'" + model.metaDescription + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.link) ? "N'" + EscapeQuote(model.link) + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.metaTitle) ? "N'" + model.metaTitle + "'" : "NULL")}, " +
                        $"{model.order}, " +
                        $"{(model.redirectStatusCode != null ? model.redirectStatusCode : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(languages) ? "N'" + EscapeQuote(languages) + "'" : "NULL")}, " +
                        $"{model.version}, " +
                        $"{(!string.IsNullOrEmpty(model.oldSlug) ? "N'" + EscapeQuote(model.oldSlug) + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.lang) ? "N'" + EscapeQuote(model.lang) + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.cssClass) ? "N'" + model.cssClass + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.redirectUrl) ? "N'" + EscapeQuote(model.redirectUrl) + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.metaExtraTag) ? "N'" + model.metaExtraTag + "'" : "NULL")}); ";
                }
                return query;
            }
        }

        /// <summary>
        /// Copy of one PGT_PAGE_TYPE row, filled from the entity and written back by
        /// AddPageTypeQuery.
        /// </summary>
        public class PageTypeModel
        {
            public PageTypeModel() { }

            /// <summary>
            /// Doubles quotes in name and cssClass only. AddPageTypeQuery splices those two
            /// unescaped and runs components and slug through EscapeQuote instead.
            /// </summary>
            public PageTypeModel(DAL.Entity.PageType type)
            {
                id = type.PGT_ID;
                name = type.PGT_Name;
                if (!string.IsNullOrEmpty(name) && name.Contains("'"))
                {
                    name = name.Replace("'", "''");
                }
                slug = type.PGT_Slug;
                components = type.PGT_Components;
                cssClass = type.PGT_CssClass;
                if (!string.IsNullOrEmpty(cssClass) && cssClass.Contains("'"))
                {
                    cssClass = cssClass.Replace("'", "''");
                }
                hasSubpage = type.PGT_HasSubPage;
                // Converts PGT_Status through its text form, so any value whose ToString is an
                // integer works. A non-numeric or out-of-range text throws FormatException or
                // OverflowException.
                status = int.Parse(type.PGT_Status.ToString());
            }

            public int id { get; set; }

            public string name { get; set; }

            public string components { get; set; }

            public int status { get; set; }

            public string slug { get; set; }

            /// <summary>
            /// Kept as a nullable int and written as a number or NULL, not as a 1/0 flag.
            /// </summary>
            public int? hasSubpage { get; set; }

            public string cssClass { get; set; }

            /// <summary>
            /// Builds a single INSERT for PGT_PAGE_TYPE with the id taken from the model, or an
            /// empty string when the model is null.
            /// </summary>
            public static string AddPageTypeQuery(PageTypeModel model)
            {
                string query = string.Empty;
                if (model != null)
                {
                    // Column order and value order match one to one, as in AddPageQuery. status is
                    // always written as a number, while hasSubpage falls back to NULL when it has
                    // no value.
                    query =
                        $"INSERT INTO [dbo].[PGT_PAGE_TYPE] (" +
                        $"[PGT_ID], " +
                        $"[PGT_Name], " +
                        $"[PGT_Components], " +
                        $"[PGT_Status], " +
                        $"[PGT_Slug], " +
                        $"[PGT_HasSubPage], " +
                        $"[PGT_CssClass] " +
                        $") VALUES(" +
                        $"{model.id}, " +
                        $"{(!string.IsNullOrEmpty(model.name) ? "N'" + model.name + "'" : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.components) ? "N'"+EscapeQuote(model.components)+"'" : "NULL")}, " +
                        $"{model.status}," +
                        $"{(!string.IsNullOrEmpty(model.slug) ? "N'" + EscapeQuote(model.slug) + "'" : "NULL")}, " +
                        $"{(model.hasSubpage.HasValue ? model.hasSubpage.Value.ToString() : "NULL")}, " +
                        $"{(!string.IsNullOrEmpty(model.cssClass) ? "N'" + model.cssClass + "'" : "NULL")});";
                }
                return query;
            }
        }
    }
}
