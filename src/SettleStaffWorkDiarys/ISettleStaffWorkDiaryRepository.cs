using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys;

/// <summary>
/// Adds nothing to the generic repository for diaries keyed by Guid.
/// </summary>
public interface ISettleStaffWorkDiaryRepository : IRepository<SettleStaffWorkDiary, Guid>
{
}
