/*
 * Full view of one stored version: the metadata shared with the summary, plus Note, the raw object
 * text and a Fields list of name and value strings. Fields starts empty, and VersionDetailField
 * holds one name and its value.
 */
using System;
using System.Collections.Generic;

namespace Dashboard.Backend.BLL.DTO.Response.Version
{
    public class VersionDetailDto
    {
        public int VrsId { get; set; }
        public int EntityType { get; set; }
        public int EntityId { get; set; }
        public int Version { get; set; }
        public int Source { get; set; }
        public string Label { get; set; }
        public string Note { get; set; }
        public int UserId { get; set; }
        public DateTime CreateDate { get; set; }
        public List<VersionDetailField> Fields { get; set; } = new();
        public string RawObject { get; set; }
    }

    public class VersionDetailField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
