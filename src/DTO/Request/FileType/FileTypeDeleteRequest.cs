/*
 * Identifies a file type to delete; its id is a string here.
 */
namespace Dashboard.Backend.BLL.DTO.Request.FileType
{
    public class FileTypeDeleteRequest
    {
        public string id { get; set; }
    }
}
