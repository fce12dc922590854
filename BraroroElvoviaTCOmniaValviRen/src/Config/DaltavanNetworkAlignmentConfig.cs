/*
 * Binds the DaltavanNetworkAlignment configuration section to one switch, ActivateTask, which
 * consumers read through IDaltavanNetworkAlignmentConfig.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    /// <summary>
    /// Configuration parameter section "DaltavanNetworkAlignment"
    /// </summary>
    [ConfigSection("DaltavanNetworkAlignment")]
    public class DaltavanNetworkAlignmentConfig : IDaltavanNetworkAlignmentConfig
    {
        #region Properties

        public bool ActivateTask { get; set; }

        #endregion

    }
}
