/*
 * Registers the service's configuration objects, the measurement repository, the database context
 * factory, the event carrier and the OAuth2 REST authentication with the dependency container. It
 * then registers three hosted services: WebServer, MeasurementGenerator and MeasurementAdapter.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.DalneRa.Config;
using Braroro.Elvovia.TC.Omnia.DalneRa.Configuration;
using Braroro.Elvovia.TC.Omnia.DalneRa.Data;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest;
using Braroro.Elvovia.TC.Omnia.DalneRa.Tasks;

namespace Braroro.Elvovia.TC.Omnia.DalneRa
{
	public sealed class DependencyFactory
		: DependencyFactoryBase<DependencyFactory>
	{
		protected override void OnInitialize()
		{
			// Config
			this.RegisterConfig<IKestrelConfig, KestrelConfig>();
			this.RegisterConfig<IMeasurementAdapterConfig, MeasurementAdapterConfig> ();

			// Builder
			this.RegisterType<IMeasurementRepository, MeasurementRepository> ();
			// Registered as a singleton so every consumer resolves the same carrier, and handlers
			// subscribed in one service see events raised from another.
			this.RegisterTypeAsSingleton<IEventCarrier, EventCarrier> ();

			// Rest Client
			this.RegisterTypeAsSingleton<IRestAuthentication, OAuth2RestAuthentication>();
			// One OAuth2 configuration class backs both the authentication and the REST client
			// configuration interfaces.
			this.RegisterConfig<IRestAuthenticationConfiguration, OAuth2RestAuthenticationConfiguration>();
			this.RegisterConfig<Libs.Abstractions.Rest.IRestClientConfiguration, OAuth2RestAuthenticationConfiguration>();
			this.RegisterConfig<IMeasurementGeneratorConfig, MeasurementGeneratorConfig> ();


			this.RegisterType<IDbContextFactory<DalneRaDbContext>, DbContextFactory> ();

			// Services
			this.RegisterService<WebServer>();
			this.RegisterService<MeasurementGenerator> ();
			this.RegisterService<MeasurementAdapter> ();


		}
	}
}
