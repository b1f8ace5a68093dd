/*
 * Pairs a Title with an Id that may be null.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Page
{
    public class MultiModelDto
    {
        public int? Id { get; set; }
        public string Title { get; set; }
    }
}
