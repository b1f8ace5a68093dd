/*
 * A row of FLT_FILETYPE. FLT_ParentID nests types under one another, and a null parent marks a
 * root, as with the seeded ids 1 to 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class FileType
    {
        [Key]
        public int FLT_ID { get; set; }
        public string FLT_Name { get; set; }
        public int? FLT_ParentID { get; set; }
        public int? FLT_DataID { get; set; }
        public bool? FLT_UseSlugPath { get; set; }
    }
}
