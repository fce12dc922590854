/*
 * Adds a numeric Id to a measurement; the context maps it as the primary key.
 */
using Braroro.Elvovia.TC.Omnia.DalneRa.Data;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models
{
    public class DaltavanMeasurementPersistance : DaltavanMeasurement, IPersistenceEntity
    {
        public long Id { get; set; }
    }
}
