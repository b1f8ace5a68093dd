/*
 * Holds one saved version of an entity: its type and id, a version number, its source, label and
 * note, the user and time, and a JSON snapshot.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class VRSVersion
    {
        [Key]
        public int VRS_ID { get; set; }
        /// <summary>
        /// 1 = Page.
        /// </summary>
        public int VRS_EntityType { get; set; }
        public int VRS_EntityID { get; set; }
        /// <summary>
        /// The entity type and entity id name the entity; this number tells its snapshots apart.
        /// </summary>
        public int VRS_Version { get; set; }
        public int VRS_Source { get; set; }
        public string VRS_Label { get; set; }
        /// <summary>
        /// JSON snapshot.
        /// </summary>
        public string VRS_Object { get; set; }
        public string VRS_Note { get; set; }
        public int VRS_UserID { get; set; }
        public DateTime VRS_CreateDate { get; set; }
    }
}
