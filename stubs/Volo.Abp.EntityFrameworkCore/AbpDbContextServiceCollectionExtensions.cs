// Stand-in for ABP's AddAbpDbContext with AddDefaultRepositories(includeAllEntities: true)
// (Volo.Abp.EntityFrameworkCore, not served): registers the DbContext for the request scope and an
// EfCoreRepository for each entity it has a DbSet of.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Microsoft.Extensions.DependencyInjection;

public static class AbpDbContextServiceCollectionExtensions
{
    public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services, Action<DbContextOptionsBuilder> optionsAction)
        where TDbContext : DbContext
    {
        services.AddDbContext<TDbContext>(optionsAction);
        // The unit of work saves every DbContext of the request.
        services.AddScoped<DbContext>(sp => sp.GetRequiredService<TDbContext>());

        var entityTypes = typeof(TDbContext).GetProperties()
            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
            .Select(p => p.PropertyType.GenericTypeArguments[0])
            .Where(t => typeof(Entity).IsAssignableFrom(t));
        foreach (var entityType in entityTypes)
        {
            services.TryAddTransient(typeof(IRepository<>).MakeGenericType(entityType),
                typeof(EfCoreRepository<,>).MakeGenericType(typeof(TDbContext), entityType));

            var keyType = entityType.BaseType is { IsGenericType: true } baseType && baseType.GetGenericTypeDefinition() == typeof(Entity<>)
                ? baseType.GenericTypeArguments[0]
                : null;
            if (keyType != null)
            {
                services.TryAddTransient(typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                    typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType));
            }
        }
        return services;
    }
}
