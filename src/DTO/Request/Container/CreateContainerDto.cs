/*
 * Fields for creating a container on a page, with order, name, status, an optional parent id and
 * CSS.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Container
{
    public class CreateContainerDto
    {
        public int PageId { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public int Status { get; set; }
        public int? ParentID { get; set; }
        public string CSS { get; set; }
    }
}
