// Stand-in for ABP's Volo.Abp.Ddd.Domain entities (not served): the entity base classes and the
// exception a lookup by id or predicate throws when nothing matches.
namespace Volo.Abp.Domain.Entities;

public abstract class Entity
{
}

public abstract class Entity<TKey> : Entity
{
    public virtual TKey Id { get; protected set; }
}

public class EntityNotFoundException(Type entityType, object id = null)
    : AbpException(id == null ? $"There is no such an entity given condition. Entity type: {entityType.FullName}"
                              : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
{
}
