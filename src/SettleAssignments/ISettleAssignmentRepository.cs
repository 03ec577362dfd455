/*
 * Repository contract for assignments keyed by Guid, implemented by
 * EfCoreSettleAssignmentRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleAssignments;

public interface ISettleAssignmentRepository : IRepository<SettleAssignment, Guid>
{
}
