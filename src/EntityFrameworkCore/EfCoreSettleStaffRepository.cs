/*
 * Generic EF Core repository for SettleStaff rows keyed by Guid. It implements
 * ISettleStaffRepository and adds no queries.
 */
using Sylavex.ProjectManagement.SettleStaffs;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

public class EfCoreSettleStaffRepository(ProjectManagementDbContext dbContext)
    : EfCoreRepository<ProjectManagementDbContext, SettleStaff, Guid>(dbContext), ISettleStaffRepository
{
}
