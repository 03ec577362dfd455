/*
 * Returns a staff member's settlement assignment records for one year, optionally narrowed to one
 * month, mapped to DTOs and filled in with the linked assignment's name, number and project short
 * name.
 */
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs;

/// <summary>
/// 结算项目关联人员应用服务层
/// </summary>
public partial class SettleAssignmentStaffAppService :
    CrudAppService<
        SettleAssignmentStaff,
        SettleAssignmentStaffDto,
        Guid,
        GetInputDto,
        CreateUpdateSettleAssignmentStaffDto,
        CreateUpdateSettleAssignmentStaffDto>,
    ISettleAssignmentStaffAppService
{
    public async Task<List<SettleAssignmentStaffDto>> GetListByStaffIdAsync(Guid staffId, int year, int month, bool flagMonth)
    {
        var query = (await _repository.GetQueryableAsync().ConfigureAwait(false))
            .Where(x => x.StaffId == staffId && x.Year == year);

        // When flagMonth is false, month is ignored and records from every month of the year are
        // returned.
        if (flagMonth)
        {
            query = query.Where(x => x.Month == month);
        }

        var assignmentQuery = await _assignmentRepository.GetQueryableAsync().ConfigureAwait(false);

        // The filtered query runs here, while the assignment query stays deferred, so each DTO
        // below issues its own lookup.
        var entities = query.ToList();
        var dtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(entities);

        // 补充关联任务分配的名称和编号
        foreach (var dto in dtos)
        {
            var assignment = assignmentQuery.FirstOrDefault(x => x.Id == dto.AssignmentId);
            // If no assignment matches AssignmentId, these three fields are left as the mapper
            // produced them.
            if (assignment != null)
            {
                dto.AssignmentName = assignment.Name;
                dto.AssignmentNumber = assignment.Number;
                dto.ProjectNameShort = assignment.ProjectNameShort;
            }
        }

        return dtos;
    }
}
