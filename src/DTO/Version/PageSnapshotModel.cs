/*
 * A page snapshot: the PageModel plus its containers as a tree, each container listing its Pcom
 * models and nested SubContainers. Every list starts empty rather than null, and
 * SnapshotSchemaVersion defaults to 1.
 */
using System;
using System.Collections.Generic;
using static Entities.Dtos.PPage;
using static Entities.Dtos.PPcom;

namespace Dashboard.Backend.BLL.DTO.Version
{
    public class PageSnapshotModel
    {
        public int SnapshotSchemaVersion { get; set; } = 1;
        public PageModel Page { get; set; }
        public List<PageSnapshotContainer> Containers { get; set; } = new();
    }

    public class PageSnapshotContainer
    {
        public int Id { get; set; }
        public int PageId { get; set; }
        public int Order { get; set; }
        public string Name { get; set; }
        public string Slug { get; set; }
        public int Status { get; set; }
        public int? ParentID { get; set; }
        public string CSS { get; set; }
        public DateTime CreateDate { get; set; }
        public List<PcomModel> Pcoms { get; set; } = new();
        /// <summary>
        /// Recursive: each sub-container carries its own Pcoms and children, so the type itself
        /// puts no limit on nesting depth.
        /// </summary>
        public List<PageSnapshotContainer> SubContainers { get; set; } = new();
    }
}
