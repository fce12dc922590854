/*
 * Holds settings bound from the DaltavanNetworkExporter section. These are three PostgreSQL table
 * names, four export file names with their export folder, and an ActivateTask switch. Consumers
 * read them through IDaltavanNetworkExporterConfig.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    /// <summary>
    /// Configuration parameter section "DaltavanNetworkExporter"
    /// </summary>
    [ConfigSection("DaltavanNetworkExporter")]
    public class DaltavanNetworkExporterConfig : IDaltavanNetworkExporterConfig
    {
        #region Properties

        //PostgreSQL
        public string TableNodeName { get; set; }
        public string TableLinkName { get; set; }
        public string TableTurnName { get; set; }

        public string ExportAreaFile { get; set; }
        public string ExportNodeFile { get; set; }
        public string ExportLinkFile { get; set; }
        public string ExportTurnFile { get; set; }

        public string ExportFolder { get; set; }

        public bool ActivateTask { get; set; }

        #endregion

    }
}
