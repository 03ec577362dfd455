/*
 * Application service contract for assignments; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleAssignments;

public interface ISettleAssignmentAppService : IApplicationService
{
}
