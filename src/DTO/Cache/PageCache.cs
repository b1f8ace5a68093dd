/*
 * Cached page payload with its url and untyped page-info and data objects.
 */
namespace Dashboard.Backend.BLL.DTO.Cache;

public class PageCache
{
    public string url { get; set; }
    public object page_info { get; set; }
    public object data { get; set; }
}
