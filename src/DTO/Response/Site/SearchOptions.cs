/*
 * Search input: an optional type id and the value to search for.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Site
{
    public class SearchOptions
    {
        public int? TypeId { get; set; }
        public string SearchValue { get; set; }
    }
}
