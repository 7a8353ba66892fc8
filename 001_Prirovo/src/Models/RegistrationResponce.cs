/*
 * Result of a registration request: numeric status, error text and a password.
 */
namespace Prirovo.Models
{
    public class RegistrationResponce
    {
        public int Status { get; set; }
        public string Error_text { get; set; }
        public string Password { get; set; }
        
    }
}
