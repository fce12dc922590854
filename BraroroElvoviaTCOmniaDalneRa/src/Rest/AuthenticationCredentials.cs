/*
 * Holds the user name and password bound from a login request body.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public class AuthenticationCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
