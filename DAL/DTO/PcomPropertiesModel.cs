using Newtonsoft.Json;

namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>
    /// The JSON held in PCOM_Properties.
    /// </summary>
    public class PcomPropertiesModel
    {
        public string headingLevel { get; set; }

        /// <summary>
        /// A null or empty string leaves headingLevel null; invalid JSON throws.
        /// </summary>
        public PcomPropertiesModel(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, this);
            }
        }
    }
}
