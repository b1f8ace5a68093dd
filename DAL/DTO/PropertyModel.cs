using Newtonsoft.Json;

namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>
    /// The JSON held in COM_Properties, read from its text.
    /// </summary>
    public class PropertyModel : PropertiesDto
    {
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
