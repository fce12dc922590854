/*
 * Declares a settable realm, client id and client secret id for REST authentication.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public interface IRestAuthenticationConfiguration
    {
        string Realm { get; set; }

        string ClientId { get; set; }

        string ClientSecretId { get; set; }
    }
}
