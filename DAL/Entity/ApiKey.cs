/*
 * A row of API_APIKEY: a named key for an owner user, created by a user and held as a prefix and a
 * hash, with a status, an optional expiry and a last-use time.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class ApiKey
    {
        /// <summary>
        /// An int key, which EF generates on add by convention.
        /// </summary>
        [Key]
        public int API_ID { get; set; }
        public int API_OwnerUserId { get; set; }
        public int API_CreatedByUserId { get; set; }
        public string API_Name { get; set; }
        public string API_Prefix { get; set; }
        public string API_KeyHash { get; set; }
        public int API_Status { get; set; }
        public DateTime? API_ExpiresAt { get; set; }
        public DateTime? API_LastUsedAt { get; set; }
        public DateTime API_CreatedAt { get; set; }
    }
}
