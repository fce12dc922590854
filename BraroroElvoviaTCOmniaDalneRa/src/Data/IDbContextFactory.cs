/*
 * Hands out contexts; covariance lets a factory for a derived context serve as a factory for a
 * base context.
 */
using Microsoft.EntityFrameworkCore;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public interface IDbContextFactory<out TContext>
        where TContext : DbContext
    {
        TContext GetDbContext();
    }
}
