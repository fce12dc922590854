/*
 * Registers the network types, the three config interfaces and three hosted services with the
 * container. The services are ValviRen for import, DaltavanNetworkExporter for GeoJSON output and
 * DaltavanNetworkAlignment for the SQL Server update.
 */
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Omnia.ValviRen.Config;
using Braroro.Elvovia.TC.Omnia.ValviRen.Network;

namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public sealed class DependencyFactory : DependencyFactoryBase<DependencyFactory>
    {
        protected override void OnInitialize()
        {
            RegisterType<IInternalNetwork, InternalNetwork>();
            RegisterType<IDaltavanNetwork, DaltavanNetwork>();
            RegisterType<IDaltavanNetworkConverter, DaltavanNetworkConverter>();

            this.RegisterConfig<IValviRenConfig, ValviRenConfig>();
            this.RegisterConfig<IDaltavanNetworkExporterConfig, DaltavanNetworkExporterConfig>();
            this.RegisterConfig<IDaltavanNetworkAlignmentConfig, DaltavanNetworkAlignmentConfig>();

            // Each registered service checks its own ActivateTask flag, so configuration decides
            // which of them do work.
            this.RegisterService<ValviRen>();
            this.RegisterService<DaltavanNetworkExporter>();
            this.RegisterService<DaltavanNetworkAlignment>();
        }
    }
}
