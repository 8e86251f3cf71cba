// Stand-in for ASP.NET Boilerplate's domain layer (Abp.Domain.*), which NuGet does not serve here.
// Entities, repositories and the connection-string resolver, with only the members this project
// calls, and an in-memory repository for callers that have no database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Abp.Domain.Entities;

namespace Abp.Domain.Entities
{
    public abstract class Entity<TPrimaryKey>
    {
        public virtual TPrimaryKey Id { get; set; }
    }

    /// <summary>An entity that always belongs to a tenant.</summary>
    public interface IMustHaveTenant
    {
        int TenantId { get; set; }
    }

    /// <summary>An entity that may belong to a tenant; null means the host.</summary>
    public interface IMayHaveTenant
    {
        int? TenantId { get; set; }
    }
}

namespace Abp.Domain.Entities.Auditing
{
    public abstract class CreationAuditedEntity<TPrimaryKey> : Entity<TPrimaryKey>
    {
    }

    public abstract class AuditedEntity<TPrimaryKey> : CreationAuditedEntity<TPrimaryKey>
    {
    }
}

namespace Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TPrimaryKey> where TEntity : Entity<TPrimaryKey>
    {
        Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);
        Task<TEntity> InsertAsync(TEntity entity);
        Task<TEntity> UpdateAsync(TEntity entity);
    }

    public interface IRepository<TEntity> : IRepository<TEntity, int> where TEntity : Entity<int>
    {
    }

    /// <summary>
    /// Keeps the entities in a list. An inserted entity whose key is still the default gets the
    /// next number.
    /// </summary>
    public class InMemoryRepository<TEntity, TPrimaryKey> : IRepository<TEntity, TPrimaryKey> where TEntity : Entity<TPrimaryKey>
    {
        private readonly List<TEntity> _entities = new List<TEntity>();

        public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate)
        {
            lock (_entities)
            {
                return Task.FromResult(_entities.FirstOrDefault(predicate.Compile()));
            }
        }

        public Task<TEntity> InsertAsync(TEntity entity)
        {
            lock (_entities)
            {
                if (EqualityComparer<TPrimaryKey>.Default.Equals(entity.Id, default(TPrimaryKey)))
                {
                    entity.Id = (TPrimaryKey)Convert.ChangeType(_entities.Count + 1, typeof(TPrimaryKey));
                }
                _entities.Add(entity);
            }
            return Task.FromResult(entity);
        }

        public Task<TEntity> UpdateAsync(TEntity entity)
        {
            lock (_entities)
            {
                var index = _entities.FindIndex(e => EqualityComparer<TPrimaryKey>.Default.Equals(e.Id, entity.Id));
                if (index < 0)
                {
                    throw new InvalidOperationException("There is no entity with id " + entity.Id + " to update.");
                }
                _entities[index] = entity;
            }
            return Task.FromResult(entity);
        }
    }

    public class InMemoryRepository<TEntity> : InMemoryRepository<TEntity, int>, IRepository<TEntity> where TEntity : Entity<int>
    {
    }
}

namespace Abp.Domain.Uow
{
    /// <summary>Arguments for picking a connection string.</summary>
    public class ConnectionStringResolveArgs : Dictionary<string, object>
    {
    }

    public interface IConnectionStringResolver
    {
        string GetNameOrConnectionString(ConnectionStringResolveArgs args);
    }
}
