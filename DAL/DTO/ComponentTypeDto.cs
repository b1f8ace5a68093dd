/*
 * A component type as MappingProfile maps it from the CMT_ columns.
 */
namespace Dashboard.Backend.DAL.DTO
{
    public class ComponentTypeDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
    }
}
