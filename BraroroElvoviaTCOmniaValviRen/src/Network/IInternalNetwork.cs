namespace Braroro.Elvovia.TC.Omnia.ValviRen.Network
{
    public interface IInternalNetwork
    {
        /// <summary>
        /// Writes the converted network out; takes the result of IDaltavanNetworkConverter.Convert.
        /// </summary>
        void Export(InternalData internalData);
    }
}
