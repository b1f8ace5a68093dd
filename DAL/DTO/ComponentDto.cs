/*
 * A component as MappingProfile builds it from Component: unprefixed columns, parsed Properties,
 * the type name, a use count and nested SubComponents, which the reverse map ignores.
 */
using System;
using System.Collections.Generic;

namespace Dashboard.Backend.DAL.DTO
{
    public class ComponentDto
    {
        public int Id { get; set; }
        public int? TypeId { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public int? Status { get; set; }
        public int? ParentId { get; set; }
        public int? Order { get; set; }
        public bool? ShowInList { get; set; }
        public DateTime CreateDate { get; set; }
        public PropertiesDto Properties { get; set; }
        public string TypeName { get; set; }
        public int UseCount { get; set; }
        public List<ComponentDto> SubComponents { get; set; }
    }
}
