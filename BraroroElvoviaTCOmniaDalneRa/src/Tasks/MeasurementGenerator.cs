/*
 * A hosted service that, when enabled, reads measurements from a JSON file on a timer and posts
 * them to the api/measurements endpoint. Before posting, it stamps each measurement with the
 * current time and may shift its speed at random. ExecuteAsync only starts the timer from
 * configuration, and each tick runs OnTimerElapsed. OnTimerElapsed resolves a REST client from the
 * same configuration and logs the outcome.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.Libs.Serialization;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.Rest.Microsoft;
using Braroro.Elvovia.TC.Omnia.DalneRa.Config;
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Tasks
{
    #region Using Directives

    #endregion

    public class MeasurementGenerator : HostedServiceBase
    {
        #region Fields

        private readonly IMeasurementGeneratorConfig config;
        private readonly IDependencyResolver resolver;
        private readonly IJsonSerializer jsonSerializer;

        protected System.Timers.Timer myTimer;

        #endregion

        #region Constructors

        public MeasurementGenerator(IMeasurementGeneratorConfig config, IDependencyResolver resolver, IJsonSerializer jsonSerializer)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            this.jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        }

        #endregion

        #region Protected Methods

        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            try
            {
                // When the generator is disabled, no timer starts and the service does nothing
                // further.
                if (!this.config.Enabled)
                {
                    return Task.CompletedTask;
                }

                // Errors while starting the timer are logged as warnings and not rethrown, which
                // leaves the generator idle.
                this.StartTimer(this.config.Timer);
            }
            catch (Exception e)
            {
                Logger.Warn("[ExecuteAsync]", e);
            }

            return Task.CompletedTask;
        }

        protected override void OnTimerElapsed(object state)
        {
            Logger.Info("Work has been started...");
            // The file is read again on every tick, so changes to it apply from the next tick.
            List<DaltavanMeasurement> measurements = this.jsonSerializer.DeserializeFile<List<DaltavanMeasurement>>(this.config.InputFilePath);

            if (measurements.IsNullOrEmpty())
            {
                Logger.Info("No measurements to send");
                return;
            }

            Logger.Info($"Imported {measurements.Count} measurements");

            // This replaces whatever time the file holds with the current clock reading.
            measurements.ForEach(x => x.RealTimeComputationTime = Clock.Now);

            // random speeds
            if (this.config.RandomData)
            {
                measurements.ForEach(x =>
                {
                    // A shift is applied only if the speed stays above zero. For example, speed 5
                    // with r = -7 would give -2, so 5 is kept; with r = 3 the speed becomes 8.
                    var r = RandomGenerator.Int(-10, 10);

                    if (x.RealTimeEstimatedSpeed + r > 0)
                    {
                        x.RealTimeEstimatedSpeed += r;
                    }
                });
            }

            // A new client is resolved on every tick, using the generator's own configuration.
            IRestClient restClient = this.resolver.ResolveRestClient(this.config);
            IRestRequest request = restClient
                .CreateRequest("api/measurements", RestMethod.Post)
                .AddContent(this.jsonSerializer.Serialize(measurements));
            IRestResponse response = restClient.SendRequest(request);

            // Any status other than 200 is only logged. The batch is not retried, and the next
            // tick reads the file again.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                Logger.Info($"Send {measurements.Count} measurements to REST API");
            }
            else
            {
                Logger.Warn($"No Measurments Send, rest error {response.StatusCode}");
            }

            Logger.Info("Work has been done");
        }

        #endregion
    }
}
