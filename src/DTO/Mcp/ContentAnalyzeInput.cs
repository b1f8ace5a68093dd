/*
 * Selects one page by id or path for content analysis; bodyTextMaxChars defaults to 3000 and full
 * text is off.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class ContentAnalyzeInput
    {
        public int? pageId { get; set; }
        public string pagePath { get; set; }
        public int bodyTextMaxChars { get; set; } = 3000;
        public bool includeFullText { get; set; }
    }
}
