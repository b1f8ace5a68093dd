/*
 * A row of AKC_APIKEYCLAIM granting one permission to the key AKC_ApiKeyId, with a status. No
 * navigation property links the two.
 */
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class ApiKeyClaim
    {
        [Key]
        public int AKC_ID { get; set; }
        public int AKC_ApiKeyId { get; set; }
        /// <summary>
        /// An <see cref="Enums.Enums.ApiKeyPermission"/> value.
        /// </summary>
        public int AKC_PermissionId { get; set; }
        public int AKC_Status { get; set; }
    }
}
