/*
 * Declares read-only contracts for two groups of settings. The first covers the REST server: port,
 * HTTPS certificate, authentication switch and response log file. The second covers a measurement
 * generator: timer, input file and switches, on top of REST client settings.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Rest;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Config
{
    public interface IKestrelConfig
    {
        int Port { get; }

        bool UseHttps { get; }

        string HttpsCertificatePath { get; }

        string HttpsCertificatePassword { get; }

        bool UseAuthentication { get; }

        string LogResponseFile { get; }
    }

    public interface IMeasurementGeneratorConfig : IRestClientConfiguration
    {
        TimerOptions Timer { get; }

        bool RandomData { get; }

        bool Enabled { get; }

        string InputFilePath { get; }

    }
}
