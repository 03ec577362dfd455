/*
 * Generic EF Core repository for SettleCompany rows keyed by Guid. It implements
 * ISettleCompanyRepository and adds no queries.
 */
using Sylavex.ProjectManagement.SettleCompanys;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

public class EfCoreSettleCompanyRepository(ProjectManagementDbContext dbContext)
    : EfCoreRepository<ProjectManagementDbContext, SettleCompany, Guid>(dbContext), ISettleCompanyRepository
{
}
