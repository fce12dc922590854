/*
 * Holds the access token and its lifetime that are returned to login callers.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public class AuthenticationToken
    {
        public string Token { get; set; }

        public int ExpiresIn { get; set; }
    }
}
