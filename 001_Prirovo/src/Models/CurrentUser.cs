/*
 * SQLite row holding the signed-in user's token data (type, lifetime, issue and expiry times) and
 * profile details, plus a class of role-name strings.
 */
using System;
using SQLite;

namespace Prirovo.Models
{
    public class CurrentUser
    {
        /// <summary>
        /// The access token is the primary key, so a row with a different token is a separate row.
        /// </summary>
        [PrimaryKey]
        public string access_token { get; set; }
        public string PhoneNumber { get; set; }
        public string FullName { get; set; }
        public string OrganizationName { get; set; }
        public string userId { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string userName { get; set; }
        public string password { get; set; }
        public string RegisterationId { get; set; }
        public string PNS_Handle { get; set; }
        public DateTime issued { get; set; }
        public DateTime expires { get; set; }
        public string RoleName { get; set; }


    }

    /// <summary>
    /// Role values are plain strings, so any comparison must match these exact texts.
    /// </summary>
    public class UserRoles
    {

        public const string User = "user";
        public const string Applicatio = "applicatio";
        public const string Staff = "staff";
        public const string Admin = "admin";


    }
}
