/*
 * Holds the API key fields passed between layers. Each value field is nullable, so a field that is
 * left out stays null rather than zero.
 */
using System;

namespace Dashboard.Backend.DAL.DTO.ApiKey
{
    public class ApiKeyDto
    {
        public int? Id { get; set; }
        public int? OwnerUserId { get; set; }
        public string Name { get; set; }
        public string Prefix { get; set; }
        public string KeyHash { get; set; }
        public int? Status { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }
}
