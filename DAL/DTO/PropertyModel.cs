using Newtonsoft.Json;

namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>
    /// The JSON held in COM_Properties.
    /// </summary>
    public class PropertyModel
    {
        public string description { get; set; }
        public string image { get; set; }
        public bool required { get; set; }
        public string maxlength { get; set; }
        public string filetypes { get; set; }
        public string items { get; set; }
        public string imageSize { get; set; }
        public string pagetype { get; set; }

        public PropertyModel() { }

        /// <summary>
        /// A null or empty string leaves every field at its default; invalid JSON throws.
        /// </summary>
        public PropertyModel(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, this);
            }
        }
    }
}
