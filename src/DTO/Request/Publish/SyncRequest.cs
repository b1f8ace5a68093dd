/*
 * Names, by its integer id, the package to synchronise.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class SyncRequest
    {
        public int packID { get; set; }
    }
}
