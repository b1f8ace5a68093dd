/*
 * Outcome of a sync: a success flag and a message.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class SyncResponse
    {
        public bool status { get; set; }
        public string message { get; set; }

    }
}
