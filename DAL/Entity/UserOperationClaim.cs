/*
 * Each row links one user id to one operation claim id and carries its own status value.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class UserOperationClaim
    {
        [Key]
        public int UOC_ID { get; set; }
        public int UOC_UserID { get; set; }
        public int UOC_OperationClaimID { get; set; }
        public int UOC_Status { get; set; }
    }
}
