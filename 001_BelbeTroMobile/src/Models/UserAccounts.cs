/*
 * Holds a username and password pair as plain string properties.
 */
namespace BelbeTro.Mobile.Models
{
   public class UserAccounts
    {
        public string Username { get; set; }

        public string Password { get; set; }
    }
}
