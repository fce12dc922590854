/*
 * Declares issuing a token from credentials and checking a token string.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public interface IRestAuthentication
    {
        AuthenticationToken Authenticate(AuthenticationCredentials credentials);

        bool CheckAuthentication(string token);
    }
}
