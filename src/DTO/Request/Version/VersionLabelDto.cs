/*
 * Assigns a text label to the version with the given VrsId.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Version
{
    public class VersionLabelDto
    {
        public int VrsId { get; set; }
        public string Label { get; set; }
    }
}
