/*
 * Hosts the REST API in an embedded Kestrel server that runs as a hosted service. The constructor
 * builds the host to listen on all IPv4 interfaces at the configured port. When HTTPS is on, it
 * uses a certificate file whose password is decrypted first. It also registers the injected
 * carrier, authenticator, config and serializer as singletons for the controller. ExecuteAsync
 * starts the host and Dispose releases it.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.DalneRa.Config;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Tasks
{
    #region Using Directives

    #endregion

    public class WebServer : HostedServiceBase
    {
        #region Fields

        private readonly IWebHost host;

        #endregion

        #region Constructors

        public WebServer(ICrypter security, 
                         IKestrelConfig configuration,
                         IEventCarrier eventCarrier,
                         IRestAuthentication restServerAuthentication,
                         IJsonSerializer jsonSerializer)
        {
            this.host = new WebHostBuilder()
                .UseKestrel()
                .ConfigureKestrel((context, options) =>
                {
                    if (configuration.UseHttps)
                    {
                        // The port serves either HTTPS or plain HTTP, never both.
                        options.Listen(IPAddress.Any,
                            configuration.Port,
                            listenOptions => { listenOptions.UseHttps(configuration.HttpsCertificatePath, security.Decrypt(configuration.HttpsCertificatePassword)); });
                    }
                    else
                    {
                        options.Listen(IPAddress.Any, configuration.Port);
                    }
                })
                .UseStartup<WebServerStartup>()
                .ConfigureServices(c =>
                {
                    c.AddMvc(x =>
                    {
                        // UseMvc in the startup class is allowed only with endpoint routing off;
                        // otherwise startup throws.
                        x.EnableEndpointRouting = false;
                    });
                    // Each instance is registered under its interface type, inferred from the
                    // parameter type, which matches what the controller's constructor asks for.
                    c.AddSingleton(eventCarrier);
                    c.AddSingleton(restServerAuthentication);
                    c.AddSingleton(configuration);
                    c.AddSingleton(jsonSerializer);
                }).Build();
        }

        #endregion

        #region Protected Methods

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            // Start returns once the server is listening, and Kestrel then handles requests
            // itself, so the completed task does not mean the server has stopped.
            this.host.Start();

            return Task.CompletedTask;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Stops the web host and frees its port when the service is disposed at shutdown.
            if (disposing)
            {
                this.host.Dispose();
            }
        }

        #endregion
    }
}
