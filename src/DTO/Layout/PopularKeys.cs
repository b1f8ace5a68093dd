/*
 * A title and link pair for one popular key entry.
 */
namespace Dashboard.Backend.BLL.DTO.Layout;

public class PopularKeys
{
    public string title { get; set; }
    public string link { get; set; }
}
