/*
 * Holds one named operation claim, keyed by OC_ID, with an int status.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class OperationClaim
    {
        [Key]
        public int OC_ID { get; set; }
        public string OC_Name { get; set; }
        public int OC_Status { get; set; }
    }
}
