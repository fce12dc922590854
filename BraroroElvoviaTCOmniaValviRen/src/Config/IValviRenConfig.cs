namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    /// <summary>
    /// Read-only view of the ValviRen section. The folder and file names are combined by the import
    /// and export code.
    /// </summary>
    public interface IValviRenConfig
    {
        bool ActivateTask { get; }

        string ImportFolder { get; }
        string ImportAreaFile { get; }
        string ImportNodeFile { get; }
        string ImportLinkFile { get; }
        string ImportTurnFile { get; }

        string ExportFolder { get; }
        string ExportAreaFile { get; }
        string ExportNodeFile { get; }
        string ExportLinkFile { get; }
        string ExportTurnFile { get; }

    }
}
