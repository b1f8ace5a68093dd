namespace Dashboard.Backend.BLL.DTO.Response.PageServices
{
    /// <summary>
    /// The links of a page's blog-detail component; List starts empty.
    /// </summary>
    public class BlogDetailComponentLinksResponse
    {
        public List<BlogDetailComponentLinksResponseItem> List { get; set; } = new List<BlogDetailComponentLinksResponseItem>();
    }

    public class BlogDetailComponentLinksResponseItem
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
    }
}
