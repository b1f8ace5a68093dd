/*
 * Holds one dashboard user: email, names, password fields, type and status. It also keeps the
 * pages and sites the user may reach as JSON text, whether the user may publish, refresh-token
 * data and last-login details.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Dashboard.Backend.DAL.Entity
{
    public class User
    {
        [Key]
        public int USR_ID { get; set; }
        public string USR_Email { get; set; }
        public string USR_FirstName { get; set; }
        public string USR_LastName { get; set; }
        public string USR_Password { get; set; }
        public byte[] USR_PasswordHash { get; set; }
        public byte[] USR_PasswordSalt { get; set; }
        public int USR_Type { get; set; }
        /// <summary>
        /// -1 blocked, -2 deleted.
        /// </summary>
        public int USR_Status { get; set; }
        /// <summary>
        /// JSON list of page ids.
        /// </summary>
        public string USR_Pages { get; set; }
        /// <summary>
        /// JSON list of ids, or null.
        /// </summary>
        public string USR_SiteAccess { get; set; }
        public bool USR_UsePublish { get; set; }
        /// <summary>
        /// Only a hash of the refresh token is kept here, with the times it was created and
        /// expires.
        /// </summary>
        public string USR_RefreshTokenHash { get; set; }
        public DateTime? USR_RefreshTokenExpiry { get; set; }
        public DateTime? USR_RefreshTokenCreated { get; set; }
        public DateTime? USR_LastLoginDate { get; set; }
        public string USR_LastLoginIP { get; set; }
        public int USR_TokenVersion { get; set; }
    }
}
