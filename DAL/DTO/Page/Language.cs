namespace Dashboard.Backend.DAL.DTO.Page
{
    /// <summary>
    /// One entry of the JSON array in PAG_Language.
    /// </summary>
    public class Language
    {
        public int pageId { get; set; }
        public string lang { get; set; }
    }
}
