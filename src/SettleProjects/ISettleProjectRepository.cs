/*
 * Repository contract for projects keyed by Guid, implemented by EfCoreSettleProjectRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleProjects;

public interface ISettleProjectRepository : IRepository<SettleProject, Guid>
{
}
