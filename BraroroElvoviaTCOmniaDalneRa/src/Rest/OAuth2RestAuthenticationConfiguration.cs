/*
 * Binds the OAuth2 configuration section into one object. It supplies both the provider settings
 * (realm, client id and secret) and the REST client settings used to reach the provider.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    [ConfigSection("OAuth2")]
    public class OAuth2RestAuthenticationConfiguration : IRestAuthenticationConfiguration, IRestClientConfiguration
    {
        #region Public Properties

        public bool UseGzipAutomaticDecompression { get; set; }

        public string Realm { get; set; }
        public string ClientId { get; set; }
        public string ClientSecretId { get; set; }

        #endregion

        #region IRestClientConfiguration Implementation

        public string BaseAddress { get; set; }
        public bool BypassHttps { get; set; }
        public bool UseHttps { get; set; }
        public string SecurityCertificationPath { get; set; }
        public string SecurityCertificationPassword { get; set; }
        /// <summary>
        /// This defaults to 100 when the section omits it; the REST client that reads it sets its
        /// unit.
        /// </summary>
        public int Timeout { get; set; } = 100;

        #endregion
    }
}
