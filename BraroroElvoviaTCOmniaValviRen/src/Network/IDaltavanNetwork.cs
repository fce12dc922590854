/*
 * Declares one parameterless operation, Import, that yields a DaltavanData value.
 */
namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public interface IDaltavanNetwork
    {
        DaltavanData Import();
    }
}
