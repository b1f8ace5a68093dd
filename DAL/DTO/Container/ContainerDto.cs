/*
 * A container as sent out: the stored CON_ columns, plus SubContainers for nesting and
 * PageComponents, which is a list of untyped objects.
 */
using System;
using System.Collections.Generic;

namespace Dashboard.Backend.DAL.DTO.Container
{
    public class ContainerDto
    {
        public int Id { get; set; }
        public int PageId { get; set; }
        public int? ParentID { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public string CSS { get; set; }
        public int Order { get; set; }
        public int Status { get; set; }
        public DateTime CreateDate { get; set; }
        public List<ContainerDto> SubContainers { get; set; }
        public List<object> PageComponents { get; set; }

        /// <summary>
        /// Every field stays at its default, and both lists stay null.
        /// </summary>
        public ContainerDto() { }

        /// <summary>
        /// Copies the CON_ columns; SubContainers and PageComponents stay null.
        /// </summary>
        public ContainerDto(Entity.Container container)
        {
            Id = container.CON_ID;
            PageId = container.CON_PageID;
            ParentID = container.CON_ParentID;
            Name = container.CON_Name;
            Slug = container.CON_Slug;
            CSS = container.CON_CSS;
            Order = container.CON_Order;
            Status = container.CON_Status;
            CreateDate = container.CON_CreateDate;
        }
    }
}
