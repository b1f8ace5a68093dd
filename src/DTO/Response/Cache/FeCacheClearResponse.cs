/*
 * Cache clear reply whose ok and cleared fields are both strings.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Cache
{
    public class FeCacheClearResponse
    {
        public string ok { get; set; }
        public string cleared { get; set; }
    }
}
