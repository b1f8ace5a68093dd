/*
 * Search state with Today and Yesterday as strings, a page number and status text.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Site
{

    public class SearchObjectDto
    {
        public string Today { get; set; }
        public string Yesterday { get; set; }
        public int Page { get; set; }
        public string Status { get; set; }
    }
}
