/*
 * Pairs a page's integer id with its display name.
 */
namespace Dashboard.Backend.BLL.Security
{
    public class PageAccess
    {
        public int id { get; set; }
        public string Name { get; set; }
    }
}
