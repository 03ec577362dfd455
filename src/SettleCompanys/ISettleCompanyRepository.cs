/*
 * Repository contract for companies keyed by Guid, implemented by EfCoreSettleCompanyRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleCompanys;

public interface ISettleCompanyRepository : IRepository<SettleCompany, Guid>
{
}
