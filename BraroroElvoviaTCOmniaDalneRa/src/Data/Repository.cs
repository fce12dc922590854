/*
 * Persists entities through a new context from the injected factory on every call. Each Create,
 * Delete and GetAll first runs Flush, then applies its change and saves before the context is
 * disposed. Flush writes any entities held in the locked buffer through a separate context. On
 * failure the entities go back into the buffer and the error is logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Data
{
    public abstract class Repository<TEntity> : IRepository<TEntity> where TEntity : class, IPersistenceEntity
    {
        protected readonly IDbContextFactory<DalneRaDbContext> contextFactory;
        /// <summary>
        /// Pending entities for Flush; the list is also its own lock object.
        /// </summary>
        private readonly List<TEntity> buffer = new List<TEntity>();

        protected Repository(IDbContextFactory<DalneRaDbContext> contextFactory)
        {
            this.contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        }

        public async Task Create(TEntity entity)
        {
            this.Flush("Create");
            // Each call opens and disposes its own context, so no tracked state carries over
            // between calls.
            await using var context = this.contextFactory.GetDbContext();
            await context.Set<TEntity>().AddAsync(entity);
            await context.SaveChangesAsync();
        }

        public async Task Create(IEnumerable<TEntity> entities)
        {
            this.Flush("Create");
            await using var context = this.contextFactory.GetDbContext();
            foreach (var e in entities)
            {
                await context.Set<TEntity>().AddAsync(e);
            }
            await context.SaveChangesAsync();
        }

        public async Task Delete(TEntity entity)
        {
            this.Flush("Delete");
            await using var context = this.contextFactory.GetDbContext();
            context.Set<TEntity>().Remove(entity);
            await context.SaveChangesAsync();
        }

        public async Task Delete(IEnumerable<TEntity> entities)
        {
            this.Flush("Delete");
            await using var context = this.contextFactory.GetDbContext();
            foreach (var e in entities)
            {
                context.Set<TEntity>().Remove(e);
            }
            await context.SaveChangesAsync();
        }

        public IEnumerable<TEntity> GetAll()
        {
            this.Flush("GetAll");
            using var c = this.contextFactory.GetDbContext();
            // Copying into a List runs the query now, while the context is still open; a lazily
            // enumerated set would fail after the using disposes it.
            return new List<TEntity>(c.Set<TEntity>());
        }

        private void Flush(object sender)
        {
            TEntity[] flushBuffer;
            lock (this.buffer)
            {
                if (!this.buffer.Any())
                {
                    return;
                }
                // Copy then clear under the lock, so the database write runs without holding it.
                flushBuffer = this.buffer.ToArray();
                this.buffer.Clear();
            }

            try
            {
                using var c = this.contextFactory.GetDbContext();
                c.AddRange(flushBuffer);
                c.SaveChanges();
                Logger.Debug($"{typeof(TEntity).Name} - {sender} flush from buffer to repository");
            }
            catch (Exception e)
            {
                // Putting the snapshot back lets the next call's Flush retry it, since the
                // exception is swallowed here.
                this.buffer.AddRange(flushBuffer);
                Logger.Error($"{typeof(TEntity).Name} - {sender}: {e.Message}", e);
            }
        }

    }
}
