/*
 * Listing result: status, message and the packages converted to PackModel rows.
 */
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class PublishList
    {
        public bool status { get; set; }
        public string message { get; set; }
        public List<PackModel> objects { get; set; }
    }
}
