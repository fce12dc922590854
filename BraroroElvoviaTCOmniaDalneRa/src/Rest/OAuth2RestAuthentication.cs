/*
 * Logs users in and checks tokens against an OpenID Connect provider through an injected REST
 * client, with the realm, client id and secret taken from configuration. Authenticate posts a
 * password grant to the realm's token endpoint and maps the reply to an AuthenticationToken.
 * CheckAuthentication posts the token to the introspection endpoint and reads its active flag.
 * Both return a failure value, null or false, when the response or its content is missing, when
 * the status is not 200, or when the body deserialises to null.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public class OAuth2RestAuthentication : IRestAuthentication
    {
        #region Fields

        private readonly IJsonSerializer jsonSerializer;
        private readonly IRestClient restClient;
        private readonly IRestAuthenticationConfiguration restAuthenticationConfiguration;

        #endregion

        #region Constructors

        public OAuth2RestAuthentication(IJsonSerializer jsonSerializer,
                                        IRestClient restClient,
                                        IRestAuthenticationConfiguration restAuthenticationConfiguration)
        {
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
            this.restClient = restClient ?? throw new ArgumentNullException(nameof(restClient));
            this.restAuthenticationConfiguration = restAuthenticationConfiguration ?? throw new ArgumentNullException(nameof(restAuthenticationConfiguration));
        }

        #endregion

        #region Public Methods

        public AuthenticationToken Authenticate(AuthenticationCredentials credentials)
        {
            // The path is relative, so the client's base address must point at the provider root.
            // For example, realm "demo" gives auth/realms/demo/protocol/openid-connect/token.
            IRestRequest restRequest = this.restClient.CreateRequest($"auth/realms/{this.restAuthenticationConfiguration.Realm}/protocol/openid-connect/token", RestMethod.Post)
                .AddHeader("Cache-Control", "no-cache")
                .AddContent(new Dictionary<string, string>
                {
                    {"grant_type", "password"},
                    {"username", credentials.Username},
                    {"password", credentials.Password},
                    {"client_id", this.restAuthenticationConfiguration.ClientId},
                    {"client_secret", this.restAuthenticationConfiguration.ClientSecretId},
                });

            IRestResponse response = this.restClient.SendRequest(restRequest);

            // Any status other than 200 yields null, which the login route turns into 401.
            if (response?.Content == null ||
                response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }

            var responseData = this.jsonSerializer.Deserialize<OAuth2TokenResponse>(response.Content?.ReadAsString());

            if (responseData == null)
            {
                return null;
            }

            // Only the access token and its lifetime are passed on. The refresh token, token type
            // and session state are dropped.
            return new AuthenticationToken
            {
                Token = responseData.access_token,
                ExpiresIn = responseData.expires_in
            };
        }

        /// <summary>
        /// This runs for every guarded request when authentication is on. Each check costs one
        /// round trip to the provider, since no result is kept here.
        /// </summary>
        public bool CheckAuthentication(string token)
        {
            IRestRequest restRequest = this.restClient.CreateRequest($"auth/realms/{this.restAuthenticationConfiguration.Realm}/protocol/openid-connect/token/introspect", RestMethod.Post)
                .AddHeader("Cache-Control", "no-cache")
                .AddHeader("Authorization", $"Bearer {this.restAuthenticationConfiguration.ClientId}")
                .AddContent($"token_type_hint=requesting_party_token&client_id={this.restAuthenticationConfiguration.ClientId}&client_secret={this.restAuthenticationConfiguration.ClientSecretId}&token={token}", RestContentType.FormUrlEncoded);

            IRestResponse response = this.restClient.SendRequest(restRequest);

            if (response?.Content == null ||
                response.StatusCode != HttpStatusCode.OK)
            {
                return false;
            }

            var content = this.jsonSerializer.Deserialize<OAuth2AuthenticationResponse>(response.Content?.ReadAsString());

            // A reply that parses but has active false, or has no active field at all so the bool
            // defaults to false, counts as invalid.
            return content != null && content.active;
        }

        #endregion
    }
}
