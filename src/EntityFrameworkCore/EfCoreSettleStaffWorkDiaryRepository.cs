/*
 * Generic EF Core repository for SettleStaffWorkDiary rows keyed by Guid. It implements
 * ISettleStaffWorkDiaryRepository over ProjectManagementDbContext and adds no queries.
 */
using Sylavex.ProjectManagement.SettleStaffWorkDiarys;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

public class EfCoreSettleStaffWorkDiaryRepository(ProjectManagementDbContext dbContext)
    : EfCoreRepository<ProjectManagementDbContext, SettleStaffWorkDiary, Guid>(dbContext), ISettleStaffWorkDiaryRepository
{
}
