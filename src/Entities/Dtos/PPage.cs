/*
 * Carries page and page-type rows as plain models and turns them back into T-SQL text that keeps
 * their original ids. Entity data comes in through the constructors, which copy columns, double
 * single quotes in free-text fields, format dates as strings and parse the language JSON. The
 * static builders then splice those values into INSERT or UPDATE statements on a SqlScript. The
 * page type travels inside the page model but is written by its own builder. Each builder returns
 * an empty SqlScript for a null model.
 */
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.Entity;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace Entities.Dtos
{
    /// <summary>
    /// Has no state of its own besides an empty constructor; it only groups PageModel and
    /// PageTypeModel.
    /// </summary>
    public class PPage
    {
        public PPage() { }
        /// <summary>
        /// Flat copy of one PAG_PAGE row plus its page type. Text fields are already quote-doubled
        /// and dates are held as strings, so the builders below can splice values straight into SQL
        /// text.
        /// </summary>
        public class PageModel
        {
            /// <summary>
            /// Still creates an empty PageTypeModel, so typeModel is not null on an instance built
            /// without an entity.
            /// </summary>
            public PageModel()
            {
                this.typeModel = new PageTypeModel();
            }

            /// <summary>
            /// Uses the supplied pageType instead of page.PageType, so the caller decides which
            /// type row the model carries.
            /// </summary>
            public PageModel(Page page, PageType pageType)
            {
                this.typeModel = new PageTypeModel(pageType);

                this.id = page.PAG_ID;
                // PAG_TypeID is nullable, and .Value throws InvalidOperationException when it is
                // null, so a page without a type cannot be converted.
                this.typeId = page.PAG_TypeID.Value;
                this.parentId = page.PAG_ParentID;
                this.sitemapParentId = page.PAG_SitemapParentID;
                this.title = page.PAG_Title;
                // Single quotes are doubled for SQL literals, so it's becomes it''s. The six
                // fields doubled here (title, metaDescription, metaTag, metaTitle, metaExtraTag,
                // cssClass) are exactly the ones the builders pass through Escaped.
                if (!string.IsNullOrEmpty(this.title) && this.title.Contains("'"))
                {
                    this.title = this.title.Replace("'", "''");
                }
                // slug, oldSlug and link are copied unchanged and are later written with
                // TextOrNull alone, without Unescape.
                this.slug = page.PAG_Slug;
                this.oldSlug = page.PAG_OldSlug;
                this.metaDescription = page.PAG_Metadescription;
                if (!string.IsNullOrEmpty(this.metaDescription) && this.metaDescription.Contains("'"))
                {
                    this.metaDescription = this.metaDescription.Replace("'", "''");
                }
                this.metaTag = page.PAG_Metatag;
                if (!string.IsNullOrEmpty(this.metaTag) && this.metaTag.Contains("'"))
                {
                    this.metaTag = this.metaTag.Replace("'", "''");
                }
                this.metaTitle = page.PAG_Metatitle;
                if (!string.IsNullOrEmpty(this.metaTitle) && this.metaTitle.Contains("'"))
                {
                    this.metaTitle = this.metaTitle.Replace("'", "''");
                }
                this.metaExtraTag = page.PAG_ExtraMetaTag;
                if (!string.IsNullOrEmpty(this.metaExtraTag) && this.metaExtraTag.Contains("'"))
                {
                    this.metaExtraTag = this.metaExtraTag.Replace("'", "''");
                }
                this.link = page.PAG_Link;
                this.cssClass = page.PAG_CssClass;
                if (!string.IsNullOrEmpty(this.cssClass) && this.cssClass.Contains("'"))
                {
                    this.cssClass = this.cssClass.Replace("'", "''");
                }
                // Invalid JSON in PAG_Language is swallowed and leaves languages as the empty list
                // from its initializer; a null column skips parsing the same way.
                try
                {
                    if (page.PAG_Language != null)
                    {
                        this.languages = JsonConvert.DeserializeObject<List<Language>>(page.PAG_Language);
                    }
                }
                catch (Exception)
                {
                }
                this.lang = page.PAG_Lang;
                if (page.PAG_OnlineDate.HasValue)
                {
                    // Dates become strings in the "yyyy-MM-dd HH:mm:ss" layout that the builders
                    // wrap in CAST(... AS DateTime). A null online or offline date leaves the
                    // string null.
                    this.onlineDate = page.PAG_OnlineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (page.PAG_OfflineDate.HasValue)
                {
                    this.offlineDate = page.PAG_OfflineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                // PAG_CreateDate is read without a null check, so it is always formatted.
                this.createDate = page.PAG_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");

                // When order, version or status is null in the entity, the int property keeps its
                // default of 0, and the builders write that 0 back.
                if (page.PAG_Order.HasValue)
                {
                    this.order = page.PAG_Order.Value;
                }
                if (page.PAG_Version.HasValue)
                {
                    this.version = page.PAG_Version.Value;
                }
                if (page.PAG_Status.HasValue)
                {
                    this.status = page.PAG_Status.Value;
                }

                this.publishStatus = page.PAG_PublishStatus;
                this.showinsearch = page.PAG_ShowInSearch;
                this.redirectUrl = page.PAG_RedirectUrl;
                this.metaindex = page.PAG_MetaIndex;
                this.metafollow = page.PAG_MetaFollow;
                this.showinsitemap = page.PAG_ShowInSitemap;
                this.redirectStatusCode = page.PAG_RedirectStatusCode;
                this.sitemapParentId = page.PAG_SitemapParentID;
            }

            /// <summary>
            /// Same mapping, but the type comes from page.PageType, which PageTypeModel
            /// dereferences at once, so that navigation property has to be populated.
            /// </summary>
            public PageModel(Page page)
            {
                this.typeModel = new PageTypeModel(page.PageType);

                this.id = page.PAG_ID;
                this.typeId = page.PAG_TypeID.Value;
                this.parentId = page.PAG_ParentID;
                this.title = page.PAG_Title;
                if (!string.IsNullOrEmpty(this.title) && this.title.Contains("'"))
                {
                    this.title = this.title.Replace("'", "''");
                }
                this.slug = page.PAG_Slug;
                this.oldSlug = page.PAG_OldSlug;
                this.metaDescription = page.PAG_Metadescription;
                if (!string.IsNullOrEmpty(this.metaDescription) && this.metaDescription.Contains("'"))
                {
                    this.metaDescription = this.metaDescription.Replace("'", "''");
                }
                this.metaTag = page.PAG_Metatag;
                if (!string.IsNullOrEmpty(this.metaTag) && this.metaTag.Contains("'"))
                {
                    this.metaTag = this.metaTag.Replace("'", "''");
                }
                this.metaTitle = page.PAG_Metatitle;
                if (!string.IsNullOrEmpty(this.metaTitle) && this.metaTitle.Contains("'"))
                {
                    this.metaTitle = this.metaTitle.Replace("'", "''");
                }
                this.metaExtraTag = page.PAG_ExtraMetaTag;
                if (!string.IsNullOrEmpty(this.metaExtraTag) && this.metaExtraTag.Contains("'"))
                {
                    this.metaExtraTag = this.metaExtraTag.Replace("'", "''");
                }
                this.link = page.PAG_Link;
                this.cssClass = page.PAG_CssClass;
                if (!string.IsNullOrEmpty(this.cssClass) && this.cssClass.Contains("'"))
                {
                    this.cssClass = this.cssClass.Replace("'", "''");
                }
                try
                {
                    if (page.PAG_Language != null)
                    {
                        this.languages = JsonConvert.DeserializeObject<List<Language>>(page.PAG_Language);
                    }
                }
                catch (Exception)
                {
                }
                this.lang = page.PAG_Lang;
                if (page.PAG_OnlineDate.HasValue)
                {
                    this.onlineDate = page.PAG_OnlineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                if (page.PAG_OfflineDate.HasValue)
                {
                    this.offlineDate = page.PAG_OfflineDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                }
                this.createDate = page.PAG_CreateDate.ToString("yyyy-MM-dd HH:mm:ss");

                if (page.PAG_Order.HasValue)
                {
                    this.order = page.PAG_Order.Value;
                }
                if (page.PAG_Version.HasValue)
                {
                    this.version = page.PAG_Version.Value;
                }
                if (page.PAG_Status.HasValue)
                {
                    this.status = page.PAG_Status.Value;
                }

            this.publishStatus = page.PAG_PublishStatus;
            this.redirectUrl = page.PAG_RedirectUrl;
            this.showinsearch = page.PAG_ShowInSearch;
            this.metaindex = page.PAG_MetaIndex;
            this.metafollow = page.PAG_MetaFollow;
            this.showinsitemap = page.PAG_ShowInSitemap;
                this.redirectStatusCode = page.PAG_RedirectStatusCode;
                this.sitemapParentId = page.PAG_SitemapParentID;
            }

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
            public string? onlineDate { get; set; }
            public string? offlineDate { get; set; }
            public int status { get; set; }
            public string createDate { get; set; }
            public string? redirectUrl { get; set; }
            public int? redirectStatusCode { get; set; }
            public bool? showinsearch { get; set; }
            public bool? showinsitemap { get; set; }
            public bool? metaindex { get; set; }
            public bool? metafollow { get; set; }

            /// <summary>
            /// Neither page builder writes this type row; writing it takes a separate
            /// AddPageTypeQuery call.
            /// </summary>
            public PageTypeModel typeModel { get; set; }

            /// <summary>
            /// Starts as an empty list, so the constructors can leave it untouched on null or
            /// unparsable JSON.
            /// </summary>
            public List<Language> languages { get; set; } = new List<Language>();

            public bool isPublishPackage { get; set; } = true;

            /// <summary>
            /// Builds one UPDATE that rewrites all the page columns listed below for the row
            /// matching model.id. A null model or an id of 0 yields an empty script, so an unsaved
            /// model produces no statement.
            /// </summary>
            public static SqlScript UpdatePageQuery(PageModel model)
            {
                var sql = new SqlScript();
                if (model != null && model.id != 0)
                {
                    var languagesSerialized = "";
                    // Stays "" unless the list has at least one entry, so a null or empty list is
                    // never serialized to "[]".
                    if (model.languages != null && model.languages.Any())
                    {
                        languagesSerialized = JsonConvert.SerializeObject(model.languages);
                    }

                    // Numeric values are interpolated as they are: typeId 3 and id 12 give
                    // "[PAG_TypeID] = 3" and "WHERE [PAG_ID] = 12".
                    sql.Add($@"UPDATE [dbo].[PAG_PAGE] SET
                        [PAG_Title] = {Escaped(model.title)},
                        [PAG_Slug] = {SqlScript.TextOrNull(model.slug)},
                        [PAG_TypeID] = {model.typeId},
                        [PAG_CreateDate] = CAST({model.createDate ?? ""} AS DateTime),
                        [PAG_OnlineDate] = CAST({SqlScript.TextOrNull(model.onlineDate)} AS DateTime),
                        [PAG_OfflineDate] = CAST({SqlScript.TextOrNull(model.offlineDate)} AS DateTime),
                        [PAG_PublishStatus] = {model.publishStatus},
                        [PAG_Status] = {model.status},
                        [PAG_ShowInSearch] = {model.showinsearch},
                        [PAG_ShowInSitemap] = {model.showinsitemap},
                        [PAG_MetaIndex] = {model.metaindex},
                        [PAG_MetaFollow] = {model.metafollow},
                        [PAG_ParentID] = {model.parentId},
                        [PAG_SitemapParentID] = {model.sitemapParentId},
                        [PAG_RedirectStatusCode] = {model.redirectStatusCode},
                        [PAG_RedirectUrl] = {SqlScript.TextOrNull(model.redirectUrl)},
                        [PAG_Metatag] = {Escaped(model.metaTag)},
                        [PAG_Metadescription] = {Escaped(model.metaDescription)},
                        [PAG_Metatitle] = {Escaped(model.metaTitle)},
                        [PAG_Link] = {SqlScript.TextOrNull(model.link)},
                        [PAG_Order] = {model.order},
                        [PAG_Language] = {SqlScript.TextOrNull(languagesSerialized)},
                        [PAG_Version] = {model.version},
                        [PAG_OldSlug] = {SqlScript.TextOrNull(model.oldSlug)},
                        [PAG_Lang] = {SqlScript.TextOrNull(model.lang)},
                        [PAG_CssClass] = {Escaped(model.cssClass)},
                        [PAG_ExtraMetaTag] = {Escaped(model.metaExtraTag)}
                        WHERE [PAG_ID] = {model.id};");
                }

                return sql;
            }

            /// <summary>
            /// Pairs with the constructors' quote doubling. Fields doubled there go through
            /// SqlScript.Unescape before TextOrNull, while fields that were never doubled call
            /// TextOrNull directly.
            /// </summary>
            static string? Escaped(string? value)
            {
                return SqlScript.TextOrNull(SqlScript.Unescape(value));
            }

            /// <summary>
            /// INSERT that supplies PAG_ID explicitly, so the target row keeps the source id.
            /// Unlike UpdatePageQuery, only a null model is rejected, so an id of 0 is inserted as
            /// given.
            /// </summary>
            public static SqlScript AddPageQuery(PageModel model)
            {
                var sql = new SqlScript();
                if (model != null)
                {
                    // Same rule as the update: the language JSON is produced only when at least
                    // one language exists.
                    var languagesSerialized = "";
                    if (model.languages != null && model.languages.Any())
                    {
                        languagesSerialized = JsonConvert.SerializeObject(model.languages);
                    }
                    sql.Add($@"INSERT INTO [dbo].[PAG_PAGE] (
                        [PAG_ID], [PAG_Title], [PAG_Slug], [PAG_TypeID], [PAG_CreateDate], [PAG_OnlineDate], [PAG_OfflineDate],
                        [PAG_PublishStatus], [PAG_Status], [PAG_ShowInSearch], [PAG_ShowInSitemap], [PAG_MetaIndex], [PAG_MetaFollow],
                        [PAG_ParentID], [PAG_SitemapParentID], [PAG_Metatag], [PAG_Metadescription], [PAG_Link], [PAG_Metatitle],
                        [PAG_Order], [PAG_RedirectStatusCode], [PAG_Language], [PAG_Version], [PAG_OldSlug], [PAG_Lang], [PAG_CssClass],
                        [PAG_RedirectUrl], [PAG_ExtraMetaTag]
                        ) VALUES (
                        {model.id}, {Escaped(model.title)}, {SqlScript.TextOrNull(model.slug)}, {model.typeId},
                        CAST({model.createDate ?? ""} AS DateTime), CAST({SqlScript.TextOrNull(model.onlineDate)} AS DateTime),
                        CAST({SqlScript.TextOrNull(model.offlineDate)} AS DateTime), {model.publishStatus}, {model.status},
                        {model.showinsearch}, {model.showinsitemap}, {model.metaindex}, {model.metafollow},
                        {model.parentId}, {model.sitemapParentId}, {Escaped(model.metaTag)}, {Escaped(model.metaDescription)},
                        {SqlScript.TextOrNull(model.link)}, {Escaped(model.metaTitle)},
                        {model.order}, {model.redirectStatusCode}, {SqlScript.TextOrNull(languagesSerialized)},
                        {model.version}, {SqlScript.TextOrNull(model.oldSlug)}, {SqlScript.TextOrNull(model.lang)}, {Escaped(model.cssClass)},
                        {SqlScript.TextOrNull(model.redirectUrl)}, {Escaped(model.metaExtraTag)});");
                }

                return sql;
            }
        }

        /// <summary>
        /// Copy of one PGT_PAGE_TYPE row; name and cssClass get the same quote doubling as the page
        /// text fields.
        /// </summary>
        public class PageTypeModel
        {
            public PageTypeModel()
            {
            }

            public PageTypeModel(PageType type)
            {
                this.id = type.PGT_ID;
                this.name = type.PGT_Name;
                // name and cssClass are the only fields doubled here and the only two that
                // AddPageTypeQuery passes through Unescape; slug and components stay raw.
                if (!string.IsNullOrEmpty(this.name) && this.name.Contains("'"))
                {
                    this.name = this.name.Replace("'", "''");
                }
                this.slug = type.PGT_Slug;
                this.components = type.PGT_Components;
                this.cssClass = type.PGT_CssClass;
                if (!string.IsNullOrEmpty(this.cssClass) && this.cssClass.Contains("'"))
                {
                    this.cssClass = this.cssClass.Replace("'", "''");
                }
                this.hasSubpage = type.PGT_HasSubPage;
                this.status = type.PGT_Status;
            }

            public int id { get; set; }
            public string name { get; set; }
            public string components { get; set; }
            public int status { get; set; }

            public string slug { get; set; }
            public int? hasSubpage { get; set; }
            public string cssClass { get; set; }

            /// <summary>
            /// INSERT with an explicit PGT_ID. Only a null model yields an empty script, so an id
            /// of 0 is not filtered out.
            /// </summary>
            public static SqlScript AddPageTypeQuery(PageTypeModel model)
            {
                var sql = new SqlScript();
                if (model != null)
                {
                    sql.Add($@"INSERT INTO [dbo].[PGT_PAGE_TYPE]
                        ([PGT_ID], [PGT_Name], [PGT_Components], [PGT_Status], [PGT_Slug], [PGT_HasSubPage], [PGT_CssClass])
                        VALUES ({model.id}, {SqlScript.TextOrNull(SqlScript.Unescape(model.name))}, {SqlScript.TextOrNull(model.components)},
                        {model.status}, {SqlScript.TextOrNull(model.slug)}, {model.hasSubpage},
                        {SqlScript.TextOrNull(SqlScript.Unescape(model.cssClass))});");
                }

                return sql;
            }
        }
    }
}
