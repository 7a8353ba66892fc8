/*
 * Registration payload carrying a user name, full name, organization name and verification PIN.
 */
namespace Prirovo.Models
{
    public class RegisterBindingModel
    {
       
        public string UserName { get; set; }

        public string FullName { get; set; }

        public string OrganizationName { get; set; }

        public string VerificationPIN { get; set; }


    }
}
