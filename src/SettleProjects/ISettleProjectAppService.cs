/*
 * Application service contract for projects; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleProjects;

public interface ISettleProjectAppService : IApplicationService
{
}
