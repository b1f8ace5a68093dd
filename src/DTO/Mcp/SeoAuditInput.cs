/*
 * SEO audit parameters: a root page by id or path, recursive by default; checks stays null unless
 * supplied, and sampleSize defaults to 20.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class SeoAuditInput
    {
        public int? rootPageId { get; set; }
        public string rootPath { get; set; }
        public bool? recursive { get; set; } = true;
        public string[] checks { get; set; }
        public bool includeDrafts { get; set; }
        public int sampleSize { get; set; } = 20;
    }
}
