/*
 * A row of COM_COMPONENT: a component that can nest under another through COM_ParentID and belong
 * to a type through COM_TypeID. Its settings are kept as JSON text in COM_Properties. The unstored
 * fields below carry values that are worked out when the component is read.
 */
using Dashboard.Backend.DAL.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    public class Component
    {
        [Key]
        public int COM_ID { get; set; }
        public int? COM_TypeID { get; set; }
        public string COM_Name { get; set; }
        public DateTime COM_CreateDate { get; set; }
        public int? COM_Status { get; set; }
        public bool? COM_ShowInList { get; set; }
        public int? COM_ParentID { get; set; }
        public string COM_Slug { get; set; }
        /// <summary>
        /// JSON text read as <see cref="PropertyModel"/> / <see cref="PropertiesDto"/>.
        /// </summary>
        public string COM_Properties { get; set; }
        public int? COM_Order { get; set; }

        /// <summary>
        /// These navigations are configured in DashboardContext; GenericRepository reads use no
        /// Include, so they come back unset.
        /// </summary>
        public Component ParentComponent { get; set; }
        public ICollection<Component> SubComponents { get; set; }
        public ComponentType ComponentType { get; set; }

        /// <summary>
        /// MappingProfile carries these three unstored fields to ComponentDto as TypeName,
        /// Properties and UseCount.
        /// </summary>
        [NotMapped]
        public string TypeName { get; set; }
        [NotMapped]
        public PropertyModel properties { get; set; }
        [NotMapped]
        public int usecount { get; set; }
    }
}
