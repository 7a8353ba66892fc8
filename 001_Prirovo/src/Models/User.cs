/*
 * User record for sqlite-net, keyed on a string Id, with contact, profile and last-message fields.
 */
using SQLite;
using System;
using Xamarin.Forms;
namespace Prirovo.Models
{
    public class User
    {
        public User()
        {
        }
        [PrimaryKey]
        public string Id { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string UserType { get; set; }
        public bool IsActive { get; set; }
        public string Pic { get; set; }
        public string lastMessage { get; set; }
        public string unreadMessages { get; set; }
        public DateTime LastMessageDate { get; set; }
        public string NameSort
        {
            get
            {
                // Gives the first character of UserName as a string, so "user1" gives "u". It
                // throws when UserName is null or empty.
                return this.UserName[0].ToString();
            }
        }

    }
}
