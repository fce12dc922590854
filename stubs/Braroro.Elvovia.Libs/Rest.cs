// Replacement of the maker's REST client library, over HttpClient.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Rest
{
    public interface IRestClientConfiguration
    {
        string BaseAddress { get; }

        /// <summary>
        /// Seconds.
        /// </summary>
        int Timeout { get; }

        /// <summary>
        /// Accepts any server certificate, e.g. a self-signed one.
        /// </summary>
        bool BypassHttps { get; }
    }

    public enum RestMethod
    {
        Post,
    }

    public enum RestContentType
    {
        Json,
        FormUrlEncoded,
    }

    public interface IRestClient
    {
        IRestRequest CreateRequest(string resource, RestMethod method);

        IRestResponse SendRequest(IRestRequest request);
    }

    public interface IRestRequest
    {
        IRestRequest AddHeader(string name, string value);

        /// <summary>
        /// Sends the pairs as a form.
        /// </summary>
        IRestRequest AddContent(IDictionary<string, string> form);

        IRestRequest AddContent(string content, RestContentType contentType = RestContentType.Json);
    }

    public interface IRestResponse
    {
        HttpStatusCode StatusCode { get; }

        RestContent Content { get; }
    }

    public class RestContent
    {
        private readonly string text;

        public RestContent(string text)
        {
            this.text = text;
        }

        public string ReadAsString() => text;
    }
}

namespace Braroro.Elvovia.TC.Libs.Rest.Microsoft
{
    public static class RestClientResolution
    {
        public static IRestClient ResolveRestClient(this IDependencyResolver resolver, IRestClientConfiguration configuration)
            => new RestClient(configuration);
    }

    public class RestClient : IRestClient
    {
        private readonly HttpClient client;

        public RestClient(IRestClientConfiguration configuration)
        {
            var handler = new HttpClientHandler();
            if (configuration.BypassHttps)
            {
                handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
            }
            client = new HttpClient(handler)
            {
                BaseAddress = new Uri(configuration.BaseAddress),
                Timeout = TimeSpan.FromSeconds(configuration.Timeout)
            };
        }

        public IRestRequest CreateRequest(string resource, RestMethod method)
            => new RestRequest(new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), resource));

        public IRestResponse SendRequest(IRestRequest request)
        {
            using var response = client.Send(((RestRequest)request).Message);
            return new RestResponse(response.StatusCode, new RestContent(response.Content.ReadAsStringAsync().Result));
        }

        private class RestRequest : IRestRequest
        {
            public RestRequest(HttpRequestMessage message)
            {
                Message = message;
            }

            public HttpRequestMessage Message { get; }

            public IRestRequest AddHeader(string name, string value)
            {
                Message.Headers.TryAddWithoutValidation(name, value);
                return this;
            }

            public IRestRequest AddContent(IDictionary<string, string> form)
            {
                Message.Content = new FormUrlEncodedContent(form);
                return this;
            }

            public IRestRequest AddContent(string content, RestContentType contentType = RestContentType.Json)
            {
                Message.Content = new StringContent(content, Encoding.UTF8,
                    contentType == RestContentType.Json ? "application/json" : "application/x-www-form-urlencoded");
                return this;
            }
        }

        private record RestResponse(HttpStatusCode StatusCode, RestContent Content) : IRestResponse;
    }
}
