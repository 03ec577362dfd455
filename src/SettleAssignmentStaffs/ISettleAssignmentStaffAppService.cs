/*
 * Application service contract for assignment staff; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs;

public interface ISettleAssignmentStaffAppService : IApplicationService
{
}
