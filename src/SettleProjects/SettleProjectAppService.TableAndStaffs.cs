/*
 * Adds read operations to the settle project service: a paged table list that reuses the inherited
 * CRUD list query and remaps its items, and two lookups that turn a project's membership or
 * assignment rows into staff DTOs. Each lookup fetches staff one id at a time and drops ids with
 * no matching staff record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories; 

namespace Sylavex.ProjectManagement.SettleProjects
{
    [Authorize("ProjectManagement.SettleProject")]
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>, ISettleProjectAppService
    {

        public async Task<PagedResultDto<SettleProjectTableDto>> GetTableListAsync(GetInputDto input)
        {
            var pagedResult = await GetListAsync(input);
            // Items is cast to a List so the mapper can take it; the original TotalCount is reused
            // below so paging stays consistent.
            var mapItems = ObjectMapper.Map<List<SettleProjectDto>, List<SettleProjectTableDto>>((List<SettleProjectDto>)pagedResult.Items);

            return new PagedResultDto<SettleProjectTableDto>(pagedResult.TotalCount, mapItems);
        }

        // 获取项目成员详细信息
        public async Task<List<SettleStaffDto>> GetStaffsAsync(Guid id)
        {
            // Membership rows are materialized first, then each row triggers its own staff query.
            var projectStaffs = (await _projectStaffRepository.GetQueryableAsync()).Where(x => x.ProjectId == id).ToList();
            List<SettleStaff> staffs = [];

            var staffQuery = await _staffRepository.GetQueryableAsync();

            foreach (var item in projectStaffs)
            {
                // A staff id listed twice in membership rows is added twice, since no
                // de-duplication happens here.
                var staff = staffQuery.FirstOrDefault(x => x.Id == item.StaffId);

                if (staff != null)
                {
                    staffs.Add(staff);
                }
            }

            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(staffs);
        }

        // 获取项目结算人员
        public async Task<List<SettleStaffDto>> GetSettleStaffsAsync(Guid id)
        {
            var assignmentStaffQuery = await _assignmentStaffRepository.GetQueryableAsync();

            // Grouping by StaffId yields each staff once; for example three assignment rows for
            // one staff and one for another give two results.
            var grouped = assignmentStaffQuery.Where(x => x.ProjectId == id).GroupBy(x => x.StaffId);
            List<SettleStaff> staffList = [];

            var staffQuery = await _staffRepository.GetQueryableAsync();

            foreach (var group in grouped)
            {
                var staff = staffQuery.FirstOrDefault(x => x.Id == group.Key);

                if (staff != null)
                {
                    staffList.Add(staff);
                }
            }

            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(staffList);
        }

    }
}
