/*
 * One subpage entry: title, type label and url, all strings.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Page
{
    public class SubpageListResponse
    {
        public string title { get; set; }
        public string type { get; set; }
        public string url { get; set; }
    }
}
