/*
 * A row of CON_CONTAINER: a named, ordered block with CSS on the page CON_PageID, nested under
 * another container through CON_ParentID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class Container
    {
        [Key]
        public int CON_ID { get; set; }
        public int CON_PageID { get; set; }
        /// <summary>
        /// DashboardContext configures no relationship for this column, so EF neither joins on it
        /// nor checks it.
        /// </summary>
        public int? CON_ParentID { get; set; }
        public string CON_Name { get; set; }
        public string CON_Slug { get; set; }
        public string CON_CSS { get; set; }
        public int CON_Order { get; set; }
        public int CON_Status { get; set; }
        public DateTime CON_CreateDate { get; set; }

        /// <summary>
        /// Child containers (by CON_ParentID), filled by the caller.
        /// </summary>
        [NotMapped]
        public List<Container> SubList { get; set; }
    }
}
