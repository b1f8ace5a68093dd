/*
 * Generic sync outcome with a status flag, error text and typed data.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class SyncResult<T> where T : class
    {
        public bool status { get; set; }
        public string error { get; set; }
        public T data { get; set; }
    }
}
