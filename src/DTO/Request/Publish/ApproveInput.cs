/*
 * Identifies the item to approve by its id and integer type.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    public class ApproveInput
    {
        public int id { get; set; }
        public int type { get; set; }
    }
}
