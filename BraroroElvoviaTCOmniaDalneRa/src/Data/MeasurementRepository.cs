/*
 * Ties the generic repository base to persisted measurement records and passes the injected
 * context factory to the base unchanged.
 */
using Braroro.Elvovia.TC.Omnia.DalneRa.Rest.Models;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public class MeasurementRepository : Repository<DaltavanMeasurementPersistance>, IMeasurementRepository
    {
        public MeasurementRepository(IDbContextFactory<DalneRaDbContext> dbContext)
            : base(dbContext)
        {
        }
    }
}
