/*
 * Generic layout response envelope carrying a status flag, a redirect, page info and a typed
 * payload.
 */
namespace Dashboard.Backend.BLL.DTO.Layout
{
    public class LayoutResponse<T> where T : class
    {
        public bool status { get; set; }
        public string redirect { get; set; }
        public PageInfo page_info { get; set; }
        public T data { get; set; }
    }
}
