/*
 * Returns a new context on each call, first creating the SQLite database and its schema if none
 * exists yet.
 */
namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public class DbContextFactory : IDbContextFactory<DalneRaDbContext>
    {
        public DalneRaDbContext GetDbContext()
        {
            var dalneRaDbContext = new DalneRaDbContext();
            dalneRaDbContext.Database.EnsureCreated();
            return dalneRaDbContext;
        }
    }
}
