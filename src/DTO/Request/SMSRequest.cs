/*
 * An SMS message: title, content text and the recipient in to.
 */
namespace Dashboard.Backend.BLL.DTO.Request
{
    public class SMSRequest
    {
        public string title { get; set; }
        public string content { get; set; }
        public string to { get; set; }
    }
}
