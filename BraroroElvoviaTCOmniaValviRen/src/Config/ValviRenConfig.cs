/*
 * Holds settings bound from the ValviRen section. There is an import folder and an export folder,
 * each with area, node, link and turn file names, plus an ActivateTask switch. Every property has
 * a public setter so the section can be filled in, while IValviRenConfig gives consumers a
 * read-only view.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Config
{
    /// <summary>
    /// Configuration parameter section "ValviRen"
    /// </summary>
    [ConfigSection("ValviRen")]
    public class ValviRenConfig : IValviRenConfig
    {
        #region Properties
        public string ImportFolder { get; set; }
        public string ImportAreaFile { get; set; }
        public string ImportNodeFile { get; set; }
        public string ImportLinkFile { get; set; }
        public string ImportTurnFile { get; set; }
        public string ExportFolder { get; set; }
        public string ExportAreaFile { get; set; }
        public string ExportNodeFile { get; set; }
        public string ExportLinkFile { get; set; }
        public string ExportTurnFile { get; set; }

        public bool ActivateTask { get; set; }

        #endregion

    }
}
