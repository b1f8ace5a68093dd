/*
 * Holds the component settings fields. PropertyModel fills them from JSON, and MappingProfile maps
 * between the two types.
 */
namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>
    /// The JSON held in COM_Properties.
    /// </summary>
    public class PropertiesDto
    {
        public string description { get; set; }
        public string image { get; set; }
        /// <summary>
        /// False when the JSON leaves it out.
        /// </summary>
        public bool required { get; set; }
        public string maxlength { get; set; }
        public string filetypes { get; set; }
        public string items { get; set; }
        public string imageSize { get; set; }
        public string pagetype { get; set; }
    }
}
