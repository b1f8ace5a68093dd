/*
 * A row of CMT_COMPONENT_TYPE; Component.COM_TypeID points at CMT_ID.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class ComponentType
    {
        [Key]
        public int CMT_ID { get; set; }
        public string CMT_Name { get; set; }
        public string CMT_Slug { get; set; }
    }
}
