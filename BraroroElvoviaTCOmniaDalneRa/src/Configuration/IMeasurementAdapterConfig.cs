/*
 * Declares the measurement adapter settings: timer, topics and simulation switches. Only Timer has
 * a setter, so holders of the interface may replace it.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Configuration
{
    public interface IMeasurementAdapterConfig
    {
        bool Enabled { get; }

        TimerOptions Timer { get; set; }

        string RealTimeTopic { get; }
        string RecoveryTopic { get; }
        bool SimulateHarmonized { get; }
        bool SimulateAssigned { get; }
        bool SimulatePredicted { get; }

    }
}
