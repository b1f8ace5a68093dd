/*
 * Link-check parameters: a root page by id or path, recursive by default; external checks are off,
 * siteBaseUrl starts empty and concurrency defaults to 8.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class LinkCheckInput
    {
        public int? rootPageId { get; set; }
        public string rootPath { get; set; }
        public bool? recursive { get; set; } = true;
        public bool checkExternal { get; set; }
        public string siteBaseUrl { get; set; } = "";
        public int concurrency { get; set; } = 8;
    }
}
