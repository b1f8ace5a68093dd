/*
 * Menu-editing input: a menu list, a name and value, the target menu id, an optional uploaded
 * file, and the menu as both an entity and a MenuDto.
 */
using Dashboard.Backend.DAL.DTO.Menu;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class MenuViewModel
{
    public List<Menu> Menus  { get; set; }
    public string Name    { get; set; }
    public string Value   { get; set; }
    public int    MenuId  { get; set; }
    public MenuDto MenuDto { get; set; }
    public IFormFile File    { get; set; }

    public Menu Menu { get; set; }
}
