using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys;

/// <summary>
/// Declares no members of its own. Callers typed to it see only IApplicationService.
/// </summary>
public interface ISettleStaffWorkDiaryAppService : IApplicationService
{
}
