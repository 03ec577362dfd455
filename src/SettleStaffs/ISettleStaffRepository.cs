/*
 * Repository contract for staff keyed by Guid, implemented by EfCoreSettleStaffRepository.
 */
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffs;

public interface ISettleStaffRepository : IRepository<SettleStaff, Guid>
{
}
