/*
 * Meta values to apply to the listed pageIds, which start as an empty array; unset fields stay
 * null, and dryRun is true unless set to false.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    public class SeoSetInput
    {
        public int[] pageIds { get; set; } = System.Array.Empty<int>();
        public string metaTitle { get; set; }
        public string metaDescription { get; set; }
        public string extraMetaTag { get; set; }
        public bool? metaIndex { get; set; }
        public bool? metaFollow { get; set; }
        public bool dryRun { get; set; } = true;
    }
}
