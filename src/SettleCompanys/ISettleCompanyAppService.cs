/*
 * Application service contract for companies; it declares no methods.
 */
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleCompanys;

public interface ISettleCompanyAppService : IApplicationService
{
}
