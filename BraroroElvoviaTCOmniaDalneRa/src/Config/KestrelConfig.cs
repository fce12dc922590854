/*
 * Carries the "RestServer" section attribute and exposes settable properties behind the read-only
 * server settings interface, so configuration can fill them in.
 */
using Braroro.Elvovia.TC.Libs.Abstractions.Config;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Config
{
    [ConfigSection("RestServer")]
    public class KestrelConfig: IKestrelConfig
    {
        public bool UseHttps { get; set; }

        public int Port { get; set; }

        public string HttpsCertificatePath { get; set; }

        public string HttpsCertificatePassword { get; set; }

        public bool UseAuthentication { get; set; }

        public string LogResponseFile { get; set; }
    }
}
