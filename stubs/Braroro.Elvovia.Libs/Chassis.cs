// Replacement of the maker's microservice chassis: a generic host with the shared services the projects use.
using System;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.IO;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataAccess.PostgreSQL;
using Braroro.Elvovia.TC.Libs.DataAccess.SqlServerClient;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.Rest.Microsoft;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Braroro.Elvovia.TC.Libs.MicroserviceChassis
{
    public static class ServiceProgram
    {
        /// <summary>
        /// Settings come from appsettings.json in the app's base directory; environment variables
        /// (Section__Key) override them. Runs until Ctrl+C.
        /// </summary>
        public static async Task Main(DependencyFactoryBase factory)
        {
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = AppContext.BaseDirectory });
            var services = builder.Services;
            services.AddSingleton<IDependencyResolver>(factory);
            services.AddSingleton<IJsonSerializer, JsonSerializer>();
            services.AddSingleton<IFileHelper, FileHelper>();
            services.AddSingleton<ICrypter, PlainCrypter>();
            services.AddSingleton<IMessageBroker, FileMessageBroker>();
            services.AddSingleton<IStatusMap, FileStatusMap>();
            services.AddTransient<IPostgreSqlLink, PostgreSqlLink>();
            services.AddTransient<ISqlServerLink, FileSqlServerLink>();
            services.AddSingleton<IRestClient>(p => p.GetRequiredService<IDependencyResolver>().ResolveRestClient(p.GetRequiredService<IRestClientConfiguration>()));
            factory.Initialize(services, builder.Configuration);
            try
            {
                await builder.Build().RunAsync();
            }
            catch (Exception e)
            {
                Logger.Error($"Service stopped: {e.Message}");
                Environment.ExitCode = 1;
            }
        }
    }
}
