/*
 * Starts the service host with the dependency factory's singleton instance.
 */
using Braroro.Elvovia.TC.Libs.MicroserviceChassis;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.ValviRen
{
    public static class Program
    {
        public static async Task Main() => await ServiceProgram.Main(DependencyFactory.Instance);
    }

}
