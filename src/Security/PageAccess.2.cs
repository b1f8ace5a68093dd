/*
 * Plain pair of a page id and its name.
 */
namespace Dashboard.Backend.BLL.Security
{
    public class PageAccess
    {
        public int id { get; set; }
        public string Name { get; set; }
    }
}
