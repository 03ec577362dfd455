/*
 * Generic EF Core repository for SettleProject rows keyed by Guid. It implements
 * ISettleProjectRepository and adds no queries.
 */
using Sylavex.ProjectManagement.SettleProjects;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

public class EfCoreSettleProjectRepository(ProjectManagementDbContext dbContext)
    : EfCoreRepository<ProjectManagementDbContext, SettleProject, Guid>(dbContext), ISettleProjectRepository
{
}
