using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Omnia.DalneRa.Configuration;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Config
{
    /// <summary>
    /// The section key is the text "DalneRa" taken from the namespace segment, so renaming that
    /// namespace changes which section is read.
    /// </summary>
    [ConfigSection(nameof(DalneRa))]
    internal class MeasurementAdapterConfig : IMeasurementAdapterConfig
    {
        public bool Enabled { get; set; }

        public TimerOptions Timer { get; set; }

        public string RealTimeTopic { get; set; }
        public string RecoveryTopic { get; set; }
        public bool SimulateHarmonized { get; set; }
        public bool SimulateAssigned { get; set; }
        public bool SimulatePredicted { get; set; }
    }
}
