/*
 * Receives the introspection reply; only its active flag decides whether a token is valid.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public class OAuth2AuthenticationResponse
    {
        public bool active { get; set; }
    }
}
