/*
 * Builds the page metadata sent to the front end: a public url with several slug-specific
 * rewrites, SEO text, language, formatted online and offline dates, and, unless built for search,
 * sibling links and a root-first breadcrumb trail. The constructor relies on IPageService for urls
 * and full slugs and for loading the parent and sibling pages, so each call makes one page lookup
 * per ancestor. SubParentItem is the title and slug pair used by both lists.
 */
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.DTO.Layout;

public class PageInfo
{
    public int id { get; set; }
    public string url { get; set; }
    public string slug { get; set; }
    public string title { get; set; }
    public string image { get; set; }
    public string metaTitle { get; set; }
    public string description { get; set; }
    public string lang { get; set; }
    public string onlineDate { get; set; }
    public string offlineDate { get; set; }
    public string pageCssClass { get; set; }
    public string redirectUrl { get; set; }
    public bool? showInSitemap { get; set; }

    public List<SubParentItem> sibling_items { get; set; }
    public List<SubParentItem> parent_items { get; set; }
    public Dictionary<string, string> otherlangs { get; set; }

    public PageInfo() { }

    /// <summary>
    /// forSearch skips the sibling and breadcrumb lookups and leaves both lists empty. PAG_Slug
    /// must be non-null because Equals is called on it.
    /// </summary>
    public PageInfo(Page page, string uiDomain, IPageService pageService, bool forSearch = false)
    {
        this.id             = page.PAG_ID;
        this.url            = pageService.GetFullUrlForPage(page);
        // The two home slugs override the url from the service. Replace runs afterwards, and "/"
        // and "en" pass through it unchanged.
        if (page.PAG_Slug.Equals("anasayfa"))
        {
            this.url = "/";
        }
        if (page.PAG_Slug.Equals("home-page"))
        {
            this.url = "en";
        }
        // Every occurrence of "tr/" is removed, not only a leading one. For example, "tr/bireysel"
        // becomes "bireysel", which the check below then turns into an empty url.
        this.url            = this.url.Replace("tr/", "");
        this.slug           = page.PAG_Slug;
        this.title          = page.PAG_Title;
        this.metaTitle      = page.PAG_Metatitle;
        this.description    = page.PAG_Metadescription;
        this.lang           = page.PAG_Lang;
        // otherlangs always starts empty; this constructor adds no entries.
        this.otherlangs     = new Dictionary<string, string>();
        // Dates use the fixed day.month.year pattern, zero-padded to two, two and four digits,
        // with literal dots. A missing date stays null.
        this.onlineDate     = page.PAG_OnlineDate.HasValue ? page.PAG_OnlineDate.Value.ToString("dd.MM.yyyy") : null;
        this.offlineDate    = page.PAG_OfflineDate.HasValue ? page.PAG_OfflineDate.Value.ToString("dd.MM.yyyy") : null;
        this.pageCssClass   = page.PAG_CssClass;
        this.showInSitemap  = page.PAG_ShowInSitemap;
        this.redirectUrl    = page.PAG_RedirectUrl;

        if (this.url == "bireysel" || this.url == "/bireysel")
        {
            this.url = "";
        }

        // Any url that contains "landing" but is not exactly "landing" is reduced to its last path
        // segment under uiDomain. For example, "campaign/landing/summer" becomes uiDomain +
        // "/summer". The check is a substring match, so a segment such as "landing-x" also
        // triggers it.
        if (this.url != "landing" && this.url.Contains("landing"))
        {
            string[] urlParts = this.url.Split('/');
            var lastSegment = urlParts.Last();
            this.url = uiDomain + "/" + lastSegment;
        }

        this.sibling_items = new List<SubParentItem>();
        this.parent_items = new List<SubParentItem>();

        if (!forSearch)
        {
            if (page.PAG_ParentID != null)
            {
                // The direct parent is loaded first, and the loop below walks upward from it.
                Page parentItem = pageService.GetPageById(page.PAG_ParentID);
                List<Page> siblingList = pageService.GetPageListByParentId(page.PAG_ParentID);

                // Each sibling gets a slug made of "/" plus the service's full slug. A null list
                // leaves sibling_items empty.
                if (siblingList != null)
                {
                    foreach (var item in siblingList)
                    {
                        var item_slug = "/" + pageService.GetFullSlug(item);
                        this.sibling_items.Add(new SubParentItem
                        {
                            slug = item_slug,
                            title = item.PAG_Title
                        });
                    }
                }

                // Collects ancestors from nearest to farthest and stops at a page with no parent
                // or a lookup that returns null. Pages with slug "en" are left out of the trail,
                // and "yasal-bilgilendirmeler" gets an empty slug.
                while (parentItem != null)
                {
                    if (parentItem.PAG_Slug != "en")
                        this.parent_items.Add(new SubParentItem
                        {
                            slug = parentItem.PAG_Slug == "yasal-bilgilendirmeler" ? "" : "/" + pageService.GetFullSlug(parentItem),
                            title = parentItem.PAG_Title
                        });

                    if (parentItem.PAG_ParentID != null)
                    {
                        parentItem = pageService.GetPageById(parentItem.PAG_ParentID);
                    }
                    else
                    {
                        parentItem = null;
                    }
                }
            }

            // A root crumb is appended by language: an empty language or "tr" gets the Turkish
            // root with slug "/", "en" gets "Home Page" at "/en", and other languages get none.
            // The two conditions cannot both hold.
            if (string.IsNullOrEmpty(page.PAG_Lang) || page.PAG_Lang == "tr")
            {
                this.parent_items.Add(new SubParentItem
                {
                    title = "Örnek Şirket",
                    slug  = "/"
                });
            }

            if (!string.IsNullOrEmpty(page.PAG_Lang) && page.PAG_Lang == "en")
            {
                this.parent_items.Add(new SubParentItem
                {
                    title = "Home Page",
                    slug  = "/en"
                });
            }

            // Reversing puts the trail in root-first order. For a page under B, which is under A,
            // the items are collected as B, A, root and become root, A, B; the page itself is
            // never in the trail.
            this.parent_items.Reverse();
        }
    }

    public class SubParentItem
    {
        public string title { get; set; }
        public string slug  { get; set; }
    }
}
