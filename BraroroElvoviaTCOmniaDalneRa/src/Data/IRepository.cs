/*
 * Defines asynchronous create and delete for one entity or many, plus a synchronous GetAll, for
 * entity classes implementing IPersistenceEntity.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public interface IRepository<TEntity>
        where TEntity : class, IPersistenceEntity
    {
        Task Create(TEntity entity);

        Task Create (IEnumerable<TEntity> entities);

        Task Delete(TEntity entity);

        Task Delete(IEnumerable<TEntity> entities);

        IEnumerable<TEntity> GetAll();
    }
}
