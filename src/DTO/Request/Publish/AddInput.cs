/*
 * Publish request naming an object by type and id, with a note, an optional containerId and an
 * onlyPage flag.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class AddInput
    {
        public int type { get; set; }
        public int id { get; set; }
        public string note { get; set; }
        public int? containerId { get; set; }
        public bool onlyPage { get; set; }
    }
}
