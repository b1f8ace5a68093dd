namespace Dashboard.Backend.DAL.DTO.ApiKey
{
    public class ApiKeyClaimDto
    {
        public int? ApiKeyId { get; set; }
        /// <summary>
        /// An <see cref="Enums.Enums.ApiKeyPermission"/> value.
        /// </summary>
        public int? PermissionId { get; set; }
        public int? Status { get; set; }
    }
}
