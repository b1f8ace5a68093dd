/*
 * Listing filter: search text, category ids, optional month and year, and a page number that is 0
 * unless set.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Request
{
    public class FilterRequest
    {
        public string searchKey { get; set; }
        public List<int> category { get; set; }
        public int? month { get; set; }
        public int? year { get; set; }
        public int page { get; set; }
    }
}
