namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    /// <summary>
    /// Read-only view of the DaltavanNetworkAlignment section.
    /// </summary>
    public interface IDaltavanNetworkAlignmentConfig
    {
        bool ActivateTask { get; }


    }
}
