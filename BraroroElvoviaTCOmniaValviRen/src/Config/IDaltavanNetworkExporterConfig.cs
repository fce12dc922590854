/*
 * Exposes read-only exporter settings: an on/off flag, the node, link and turn table names, four
 * export file names and an export folder.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    public interface IDaltavanNetworkExporterConfig
    {
        bool ActivateTask { get; }

        string TableNodeName { get; }

        string TableLinkName { get; }

        string TableTurnName { get; }

        string ExportAreaFile { get; }

        string ExportNodeFile { get; }

        string ExportLinkFile { get; }

        string ExportTurnFile { get; }

        string ExportFolder { get; }
    }
}
