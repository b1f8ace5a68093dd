/*
 * Paged search results; searchResults starts as an empty list, alongside the total page and item
 * counts.
 */
using System.Collections.Generic;


namespace Dashboard.Backend.BLL.DTO.Response.Site
{
    public class SearchResponseList
    {
        public int totalPage { get; set; }
        public int totalCount { get; set; }
        public List<SearchResponse> searchResults { get; set; } = new List<SearchResponse>();
    }
}
