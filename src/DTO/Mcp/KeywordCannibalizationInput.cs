/*
 * Parameters for a keyword cannibalization check under a root page. keywords starts as an empty
 * array rather than null, the title, meta title, meta description and body checks are all on by
 * default, and maxPagesPerKeyword defaults to 50.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class KeywordCannibalizationInput
    {
        public string[] keywords { get; set; } = System.Array.Empty<string>();
        public int? rootPageId { get; set; }
        public string rootPath { get; set; }
        public bool? recursive { get; set; } = true;
        public bool includeDrafts { get; set; }
        public bool checkTitle { get; set; } = true;
        public bool checkMetaTitle { get; set; } = true;
        public bool checkMetaDesc { get; set; } = true;
        public bool checkBody { get; set; } = true;
        public int maxPagesPerKeyword { get; set; } = 50;
    }
}
