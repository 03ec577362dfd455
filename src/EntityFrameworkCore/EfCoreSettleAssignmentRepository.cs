/*
 * Generic EF Core repository for SettleAssignment rows keyed by Guid. It implements
 * ISettleAssignmentRepository over ProjectManagementDbContext and adds no queries.
 */
using Sylavex.ProjectManagement.SettleAssignments;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

public class EfCoreSettleAssignmentRepository(ProjectManagementDbContext dbContext)
    : EfCoreRepository<ProjectManagementDbContext, SettleAssignment, Guid>(dbContext), ISettleAssignmentRepository
{
}
