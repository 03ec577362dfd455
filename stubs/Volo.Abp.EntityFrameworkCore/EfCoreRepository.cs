// Stand-in for ABP's Volo.Abp.EntityFrameworkCore repositories (not served): IRepository over an EF
// Core DbContext. Writes are saved at once; changes to entities loaded through GetQueryableAsync are
// saved by the unit of work when the HTTP call ends (see AbpUnitOfWorkFilter).
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore;

public class EfCoreRepository<TDbContext, TEntity>(TDbContext dbContext) : IRepository<TEntity>, ITransientDependency
    where TDbContext : DbContext
    where TEntity : Entity
{
    protected TDbContext DbContext { get; } = dbContext;

    protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

    public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

    public async Task<TEntity> InsertAsync(TEntity entity)
    {
        DbSet.Add(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    public async Task InsertManyAsync(IEnumerable<TEntity> entities)
    {
        DbSet.AddRange(entities);
        await DbContext.SaveChangesAsync();
    }

    public async Task<TEntity> UpdateAsync(TEntity entity)
    {
        DbSet.Update(entity);
        await DbContext.SaveChangesAsync();
        return entity;
    }

    public async Task UpdateManyAsync(IEnumerable<TEntity> entities)
    {
        DbSet.UpdateRange(entities);
        await DbContext.SaveChangesAsync();
    }

    public async Task DeleteManyAsync(IEnumerable<TEntity> entities)
    {
        DbSet.RemoveRange(entities.ToList());
        await DbContext.SaveChangesAsync();
    }

    public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate)
    {
        // With several matches this returns the first one; ABP's GetAsync(predicate) throws
        // InvalidOperationException when more than one entity matches.
        return await FirstOrDefaultAsync(predicate) ?? throw new EntityNotFoundException(typeof(TEntity));
    }

    public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.Where(predicate).ToListAsync();

    public Task<TEntity> FirstOrDefaultAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.FirstOrDefaultAsync(predicate);
}

public class EfCoreRepository<TDbContext, TEntity, TKey>(TDbContext dbContext)
    : EfCoreRepository<TDbContext, TEntity>(dbContext), IRepository<TEntity, TKey>
    where TDbContext : DbContext
    where TEntity : Entity<TKey>
{
    public async Task<TEntity> GetAsync(TKey id)
    {
        return await DbSet.FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);
    }

    public async Task DeleteAsync(TKey id)
    {
        var entity = await DbSet.FindAsync(id);
        if (entity == null) return;
        DbSet.Remove(entity);
        await DbContext.SaveChangesAsync();
    }
}
