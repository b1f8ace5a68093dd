/*
 * Upload input for one file: a name, the saveName and numberName flags, the posted file, a target
 * folder id, and an optional linked data id and type.
 */
using Microsoft.AspNetCore.Http;

namespace Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;

public class FileViewModel
{
    public int ID { get; set; }
    public string name { get; set; }
    public bool saveName { get; set; }
    public bool numberName { get; set; }
    public IFormFile postedFile { get; set; }
    public int folderID { get; set; }
    public int? dataID { get; set; }
    public string dataType { get; set; }
}
