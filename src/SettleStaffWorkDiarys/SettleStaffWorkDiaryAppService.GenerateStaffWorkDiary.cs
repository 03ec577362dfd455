/*
 * Builds one work-diary DTO per staff member of a company for a given year from that year's
 * assignment records, then stores them. Staff are filtered by company and assignments by year, and
 * each staff member's assignments are passed to StaffWorkSwitchCal together with that member's
 * DTO. Each DTO is then matched to a stored diary by staff and year: unmatched ones are batched
 * into PostList, while matched ones are mapped onto the stored entity.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    [Authorize("ProjectManagement.SettleStaffWorkDiary")]
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary, SettleStaffWorkDiaryDto, Guid, GetInputDto, CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>, ISettleStaffWorkDiaryAppService
    {
        public async Task<bool> GenerateStaffWorkDiary(int year, Guid? companyId)
        {
            IQueryable<SettleStaffWorkDiary> queryable = await _repository.GetQueryableAsync();
            IQueryable<SettleAssignmentStaff> settleAssignmentStaffs = (await _settleAssignmentStaffsRepository.GetQueryableAsync()).Where(x => x.Year == year);
            var settleStaffs = (await _settleStaffRepository.GetQueryableAsync()).Where(x => x.CompanyId == companyId);
            List<CreateUpdateSettleStaffWorkDiaryDto> createUpdateSettleStaffWorkDiaryDtos = new();
            foreach (var staff in settleStaffs)
            {
                IQueryable<SettleAssignmentStaff> staffAssignmentStaffs = settleAssignmentStaffs.Where(x => x.StaffId == staff.Id);
                CreateUpdateSettleStaffWorkDiaryDto? staffWorkDiaryDto = createUpdateSettleStaffWorkDiaryDtos.FirstOrDefault(x => x.StaffId == staff.Id);
                // The list is searched only by the current staff id, so an entry is found only if
                // that id already came up earlier in this loop. A new DTO is also made when the
                // staff member has no assignments this year and FlagWorking is set, even if an
                // entry was found.
                if (staffWorkDiaryDto == null || (!staffAssignmentStaffs.Any() && staff.FlagWorking))
                {
                    staffWorkDiaryDto = new()
                    {
                        StaffId = staff.Id,
                        StaffName = staff.Name,
                        CascadeId = staff.CascadeId,
                        CompanyId = companyId,
                        Year = year
                    };
                    createUpdateSettleStaffWorkDiaryDtos.Add(staffWorkDiaryDto);
                }
                else staffWorkDiaryDto.CascadeId = staff.CascadeId;
                // Assignments were already filtered to the requested year, so this grouping yields
                // at most one year group. The loops only cluster assignments by month before each
                // one is handled.
                var groupByYear = staffAssignmentStaffs.GroupBy(x => x.Year);
                foreach (var yearAssignmentStaffs in groupByYear)
                {
                    var groupByMonth = yearAssignmentStaffs.GroupBy(x => x.Month);
                    foreach (var monthAssignmentStaffs in groupByMonth)
                    {
                        foreach (var assignmentStaff in monthAssignmentStaffs)
                        {
                            // Every assignment of this staff member is passed with the same DTO
                            // instance.
                            StaffWorkSwitchCal(assignmentStaff, staffWorkDiaryDto);
                        }
                    }
                }
            }
            List<CreateUpdateSettleStaffWorkDiaryDto> createList = new();
            foreach (var dto in createUpdateSettleStaffWorkDiaryDtos)
            {
                // Stored diaries are matched on StaffId and Year only, not on CompanyId.
                SettleStaffWorkDiary? entityDb = queryable.FirstOrDefault(x => x.StaffId == dto.StaffId && x.Year == dto.Year);
                if (entityDb == null) createList.Add(dto);
                else
                {
                    // The DTO goes through the entity and back, so only fields mapped in both
                    // directions reach entityDb.
                    SettleStaffWorkDiary entity = ObjectMapper.Map<CreateUpdateSettleStaffWorkDiaryDto, SettleStaffWorkDiary>(dto);
                    CreateUpdateSettleStaffWorkDiaryDto updateDto = ObjectMapper.Map<SettleStaffWorkDiary, CreateUpdateSettleStaffWorkDiaryDto>(entity);
                    // CompanyId is set again after the round trip, so the stored entity gets the
                    // requested company.
                    updateDto.CompanyId = companyId;
                    ObjectMapper.Map(updateDto, entityDb);
                }
            }
            // PostList is called once, and only when there are new diaries. The method returns
            // true on every path that finishes.
            if (createList.Count > 0) await PostList(createList);
            return true;
        }
    }
}
