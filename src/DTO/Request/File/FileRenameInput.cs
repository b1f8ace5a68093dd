/*
 * Carries a file's integer id and the new name to give it.
 */
namespace Dashboard.Backend.BLL.DTO.Request.File
{
    public class FileRenameInput
    {
        public int id { get; set; }
        public string name { get; set; }
    }
}
