/*
 * Requests a rollback to version VrsId; Mode is free text, not an enum.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Version
{
    public class VersionRollbackDto
    {
        public int VrsId { get; set; }
        public string Mode { get; set; }
    }
}
