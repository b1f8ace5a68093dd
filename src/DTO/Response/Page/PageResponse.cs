/*
 * Page envelope with status, redirect, page info and typed data, shaped like the layout response.
 */
using Dashboard.Backend.BLL.DTO.Layout;

namespace Dashboard.Backend.BLL.DTO.Response.Page
{
    public class PageResponse<T> where T : class
    {
        public bool status { get; set; }
        public string redirect { get; set; }
        public PageInfo page_info { get; set; }
        public T data { get; set; }
    }
}
