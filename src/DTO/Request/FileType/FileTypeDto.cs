/*
 * File type data with an integer Id but a string ParentID, plus optional DataID and UseSlugPath.
 */
namespace Dashboard.Backend.BLL.DTO.Request.FileType
{
    public  class FileTypeDto
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ParentID { get; set; }

        public int? DataID { get; set; }

        public bool? UseSlugPath { get; set; }

    }
}
