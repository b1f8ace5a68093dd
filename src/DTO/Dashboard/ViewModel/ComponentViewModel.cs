/*
 * Input for editing components: a name and value, an optional uploaded file, and the component
 * both as an entity and as a DTO.
 */
using System.Text.Json.Serialization;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class ComponentViewModel
{
    /// <summary>
    /// This is the System.Text.Json attribute, so the list is skipped only by that serializer and
    /// not by Newtonsoft.
    /// </summary>
    [JsonIgnore]
    public List<Component> Components { get; set; }
    public string           Name      { get; set; }
    public string           Value     { get; set; }
    public IFormFile        File      { get; set; }

    public Component    Component    { get; set; }
    public ComponentDto ComponentDto { get; set; }
}
