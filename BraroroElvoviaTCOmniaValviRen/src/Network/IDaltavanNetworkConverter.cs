/*
 * Declares one conversion step that turns a DaltavanData input into an InternalData result.
 */
using System;

namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public interface IDaltavanNetworkConverter
    {
        InternalData Convert(DaltavanData inputData);
    }
}
