/*
 * Holds one component placed on a page: the page, component and optional container ids, the order,
 * status and parent links, the value columns and the JSON properties. PComponent holds the
 * component row, and child rows are collected in the NotMapped subPcoms list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class PageComponent
    {
        [Key]
        public int PCOM_ID { get; set; }
        public int PCOM_PageID { get; set; }
        public int PCOM_ComponentID { get; set; }
        public int? PCOM_ContainerID { get; set; }
        public DateTime? PCOM_CreateDate { get; set; }
        public int? PCOM_Order { get; set; }
        public string PCOM_Name { get; set; }
        public int PCOM_Status { get; set; }
        public int? PCOM_ParentID { get; set; }
        public int? PCOM_MainPcomID { get; set; }
        /// <summary>
        /// Text, tag, date and integer values sit in separate columns. All are strings or nullable,
        /// so any of them may be empty.
        /// </summary>
        public string PCOM_Value { get; set; }
        public string PCOM_ValueTag { get; set; }
        public DateTime? PCOM_ValueDate { get; set; }
        public int? PCOM_ValueInt { get; set; }
        /// <summary>
        /// JSON text read as <see cref="DTO.PcomPropertiesModel"/>.
        /// </summary>
        public string PCOM_Properties { get; set; }
        public string PCOM_AnchorId { get; set; }

        /// <summary>
        /// Navigation to the Component row; it may be null when the related row was not loaded with
        /// the query.
        /// </summary>
        public Component PComponent { get; set; }

        /// <summary>
        /// Child page components (by PCOM_ParentID), filled by the caller.
        /// </summary>
        [NotMapped]
        public List<PageComponent> subPcoms { get; set; }
    }
}
