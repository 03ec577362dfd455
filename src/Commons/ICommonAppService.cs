/*
 * Application service contract for common operations; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.Commons;

public interface ICommonAppService : IApplicationService
{
}
