/*
 * Paging input defaulting to page 1, ten items per page and an empty search.
 */
namespace Dashboard.Backend.BLL.DTO.Request
{
    public class PaginationRequest
    {
        public int pageSize { get; set; } = 10;
        public string searchKey { get; set; } = "";
        public int page { get; set; } = 1;
    }
}
