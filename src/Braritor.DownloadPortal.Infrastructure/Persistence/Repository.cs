/*
 * Generic base that binds one DbSet from the context given at construction and wraps its add,
 * update, remove and query operations. The write methods only stage changes in the change tracker,
 * leaving saving to the caller. All members are virtual so the entity repositories can reuse or
 * override them.
 */
using Braritor.DownloadPortal.Infrastructure.Persistence.Interfaces;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace Braritor.DownloadPortal.Infrastructure.Persistence
{
    public class Repository<TEntity> : IRepository<TEntity> where TEntity : class
    {
        protected readonly DbContext _context;
        protected readonly DbSet<TEntity> _entities;

        public Repository(DbContext context)
        {
            _context = context;
            // Set<TEntity> resolves the DbSet once, and every method below works on it.
            _entities = context.Set<TEntity>();
        }

        public virtual void Add(TEntity entity)
        {
            _entities.Add(entity);
        }

        public virtual void AddRange(IEnumerable<TEntity> entities)
        {
            _entities.AddRange(entities);
        }

        public virtual void Update(TEntity entity)
        {
            _entities.Update(entity);
        }

        public virtual void UpdateRange(IEnumerable<TEntity> entities)
        {
            _entities.UpdateRange(entities);
        }

        public virtual void Remove(TEntity entity)
        {
            _entities.Remove(entity);
        }

        public virtual void RemoveRange(IEnumerable<TEntity> entities)
        {
            _entities.RemoveRange(entities);
        }

        /// <summary>
        /// Runs a COUNT query immediately against the database.
        /// </summary>
        public virtual int Count()
        {
            return _entities.Count();
        }

        /// <summary>
        /// Returns the query unexecuted; it runs when enumerated, and further LINQ applied to the
        /// IEnumerable result runs in memory.
        /// </summary>
        public virtual IEnumerable<TEntity> Find(Expression<Func<TEntity, bool>> predicate)
        {
            return _entities.Where(predicate);
        }

        public virtual TEntity GetSingleOrDefault(Expression<Func<TEntity, bool>> predicate)
        {
            // Returns null when nothing matches and throws when more than one entity does.
            return _entities.SingleOrDefault(predicate);
        }

        public virtual TEntity Get(int id)
        {
            // Looks up by primary key, returning a tracked instance without querying if one is
            // already loaded.
            return _entities.Find(id);
        }

        /// <summary>
        /// Loads the whole table into a list.
        /// </summary>
        public virtual IEnumerable<TEntity> GetAll()
        {
            return _entities.ToList();
        }
    }
}
