/*
 * Imports the network when ExecuteAsync runs with the task flag set, converts it to internal data
 * and exports the result. ImportDaltavanNetwork runs three steps in a fixed order, each consuming
 * the previous step's result: daltavanNetwork.Import, then networkConverter.Convert, then
 * internalNetwork.Export. The work runs synchronously inside ExecuteAsync.
 */
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
using Braroro.Elvovia.TC.Omnia.ValviRen.Network;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public class ValviRen : HostedServiceBase
    {
        private readonly IValviRenConfig config;
        private readonly IInternalNetwork internalNetwork;
        private readonly IDaltavanNetwork daltavanNetwork;
        private readonly IDaltavanNetworkConverter networkConverter;


        public ValviRen(IValviRenConfig config, IInternalNetwork internalNetwork, IDaltavanNetwork daltavanNetwork, IDaltavanNetworkConverter networkConverter) :
            
                base()
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.internalNetwork = internalNetwork ?? throw new ArgumentNullException(nameof(internalNetwork));
            this.daltavanNetwork = daltavanNetwork ?? throw new ArgumentNullException(nameof(daltavanNetwork));
            this.networkConverter = networkConverter ?? throw new ArgumentNullException(nameof(networkConverter));
        }

        /// <summary>
        /// The cancellation token is not passed on; the task returned is already complete because
        /// the import finishes before the return.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.ActivateTask)
            {
                return Task.CompletedTask;
            }

            ImportDaltavanNetwork();
            return Task.CompletedTask;
        }

        private void ImportDaltavanNetwork()
        {
            try
            {
                Logger.Info("Start Import Network...");
                //// 1.Import Daltavan Network
                var daltavanData = daltavanNetwork.Import();
                Logger.Info("End Import Network");

                Logger.Info("Start Convert Network...");
                //// 2. Convert Network to internal
                var internalData = networkConverter.Convert(daltavanData);
                Logger.Info("End Convert Network");


                Logger.Info("Start Export Network...");
                //// 3. Export Network
                internalNetwork.Export(internalData);
                Logger.Info("End Export Network");

            }
            catch (FileNotFoundException fnfEx)
            {
                Logger.Error(fnfEx.Message);
            }

        }
    }
}
