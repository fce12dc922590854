/*
 * Holds the settings for the "DaltavanMeasurementGenerator" section. These are the generator's
 * timer, on/off switch, input file and random-data switch, plus the REST client's base address,
 * timeout, HTTPS and certificate options and gzip decompression flag. Timeout starts at 100 unless
 * set otherwise.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Config
{
    [ConfigSection("DaltavanMeasurementGenerator")]
    public class MeasurementGeneratorConfig : IMeasurementGeneratorConfig, IRestClientConfiguration
    {
        public bool UseGzipAutomaticDecompression { get; set; }

        public TimerOptions Timer { get; set; }

        public bool Enabled { get; set; }

        public string InputFilePath { get; set; }

        public string BaseAddress { get; set; }

        public int Timeout { get; set; } = 100;
        public bool BypassHttps { get; set; }
        public bool UseHttps { get; set; }
        public string SecurityCertificationPath { get; set; }
        public string SecurityCertificationPassword { get; set; }
        public bool RandomData { get; set; }
    }
}
