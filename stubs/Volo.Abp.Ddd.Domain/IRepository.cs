// Stand-in for ABP's Volo.Abp.Domain.Repositories (Volo.Abp.Ddd.Domain, not served): the repository
// members the services call. The EF Core implementation is EfCoreRepository.
using System.Linq.Expressions;
using Volo.Abp.Domain.Entities;

namespace Volo.Abp.Domain.Repositories;

public interface IRepository<TEntity> where TEntity : Entity
{
    Task<IQueryable<TEntity>> GetQueryableAsync();

    Task<TEntity> InsertAsync(TEntity entity);

    Task InsertManyAsync(IEnumerable<TEntity> entities);

    Task<TEntity> UpdateAsync(TEntity entity);

    Task UpdateManyAsync(IEnumerable<TEntity> entities);

    Task DeleteManyAsync(IEnumerable<TEntity> entities);

    /// <summary>Throws EntityNotFoundException when nothing matches.</summary>
    Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate);

    Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);

    Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate);
}

public interface IRepository<TEntity, TKey> : IRepository<TEntity> where TEntity : Entity<TKey>
{
    /// <summary>Throws EntityNotFoundException when no entity has the id.</summary>
    Task<TEntity> GetAsync(TKey id);

    /// <summary>Does nothing when no entity has the id.</summary>
    Task DeleteAsync(TKey id);
}
