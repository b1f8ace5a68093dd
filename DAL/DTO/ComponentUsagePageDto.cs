namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>
    /// A page that places a component.
    /// </summary>
    public class ComponentUsagePageDto
    {
        public int pageId { get; set; }
        public string title { get; set; }
        public string slug { get; set; }
        public string url { get; set; }
        public int status { get; set; }
        public string lang { get; set; }
    }
}
