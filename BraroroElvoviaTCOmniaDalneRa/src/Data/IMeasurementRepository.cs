using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    /// <summary>
    /// Store of the measurements that could not be sent, read again by the recovery timer.
    /// </summary>
    public interface IMeasurementRepository : IRepository<DaltavanMeasurementPersistance>
    {
    }
}
