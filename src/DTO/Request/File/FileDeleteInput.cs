/*
 * Identifies, by its integer id, the file to be deleted.
 */
namespace Dashboard.Backend.BLL.DTO.Request.File
{
    public class FileDeleteInput
    {
        public int id { get; set; }
    }
}
