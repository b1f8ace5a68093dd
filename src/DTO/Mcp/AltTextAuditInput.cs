/*
 * Alt-text audit parameters: a root page given by id or path, recursion on by default, and
 * maxResults defaulting to 200.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class AltTextAuditInput
    {
        public int? rootPageId { get; set; }
        public string rootPath { get; set; }
        public bool? recursive { get; set; } = true;
        public bool includeDrafts { get; set; }
        public int maxResults { get; set; } = 200;
    }
}
