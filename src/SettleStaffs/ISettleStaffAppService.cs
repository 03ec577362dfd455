/*
 * Application service contract for staff; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleStaffs;

public interface ISettleStaffAppService : IApplicationService
{
}
