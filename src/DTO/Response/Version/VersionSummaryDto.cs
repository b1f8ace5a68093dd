/*
 * Version list row: ids, version number, source and label, plus who created it and when, without
 * the note or field contents.
 */
using System;

namespace Dashboard.Backend.BLL.DTO.Response.Version
{
    public class VersionSummaryDto
    {
        public int VrsId { get; set; }
        public int EntityType { get; set; }
        public int EntityId { get; set; }
        public int Version { get; set; }
        public int Source { get; set; }
        public string Label { get; set; }
        public int UserId { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
