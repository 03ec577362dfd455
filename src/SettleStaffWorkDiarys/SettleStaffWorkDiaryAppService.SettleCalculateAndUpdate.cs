/*
 * Builds one yearly work diary per staff member from a project's staff assignments, then either
 * inserts it or merges it into the diary already stored for that staff member and year.
 * SettleCalculate folds each assignment into its staff-year dto through StaffWorkSwitchCal,
 * combines each dto with any stored diary through StaffLogicOr, and sends only the new dtos to
 * PostList. UpdateAsync first runs the record through the cascade filter before the base update.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary, SettleStaffWorkDiaryDto, Guid, GetInputDto, CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>,
        ISettleStaffWorkDiaryAppService
    {
        public async Task<bool> SettleCalculate(Guid projectId)
        {
            var diaryQuery = await _repository.GetQueryableAsync();
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync();
            // Sorting by year, then month, before grouping by staff keeps each staff member's
            // assignments together for the folding loop.
            var query = assignmentStaffQuery.Where(x => x.ProjectId == projectId).OrderBy(x => x.Year).ThenBy(x => x.Month);
            var queryGroup = query.GroupBy(x => x.StaffId);
            List<CreateUpdateSettleStaffWorkDiaryDto> allList = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var staffGroup in queryGroup)
            {

                foreach (var assignmentStaff in staffGroup)
                {
                    // One dto per staff member and year, as in SaveByProject.
                    var dto = allList.FirstOrDefault(x => x.StaffId == assignmentStaff.StaffId && x.Year == assignmentStaff.Year);
                    if (dto is null)
                    {
                        dto = new CreateUpdateSettleStaffWorkDiaryDto { StaffId = assignmentStaff.StaffId, StaffName = assignmentStaff.StaffName, Year = assignmentStaff.Year };
                        allList.Add(dto);
                    }
                    StaffWorkSwitchCal(assignmentStaff, dto);
                }


            }
            List<CreateUpdateSettleStaffWorkDiaryDto> addList = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            List<CreateUpdateSettleStaffWorkDiaryDto> editList = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var dto in allList)
            {
                // The stored diary is matched by staff and year only, not by project.
                var storedDiary = diaryQuery.FirstOrDefault(x => x.StaffId == dto.StaffId && x.Year == dto.Year);
                if (storedDiary is null)
                {
                    addList.Add(dto);

                }
                else
                {
                    // The dto goes through the entity type so that StaffLogicOr can combine it
                    // with the stored diary. The result is then mapped back before it is copied
                    // onto the stored entity.
                    var diary = ObjectMapper.Map<CreateUpdateSettleStaffWorkDiaryDto, SettleStaffWorkDiary>(dto);
                    StaffLogicOr(diary, storedDiary);
                    var updateDto = ObjectMapper.Map<SettleStaffWorkDiary, CreateUpdateSettleStaffWorkDiaryDto>(diary);
                    // The stored diary keeps its cascade id and company.
                    updateDto.CascadeId = storedDiary.CascadeId;
                    updateDto.CompanyId = storedDiary.CompanyId;
                    // The merged values are written onto the stored entity instance itself. No new
                    // row is created.
                    ObjectMapper.Map(updateDto, storedDiary);
                }
            }
            // Only diaries with no stored match are posted, as one batch. The method returns true
            // whatever the outcome.
            if (addList.Count() > 0)
            {
                await PostList(addList);
            }
            return true;
        }
        public override async Task<SettleStaffWorkDiaryDto> UpdateAsync(Guid id, CreateUpdateSettleStaffWorkDiaryDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            var query = queryable.Where(x => x.Id == id);

            // A record that doesn't pass FilterByCascadeIds with flagCascadeId drops out here, as
            // if it didn't exist.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);

            // Returns null instead of throwing when the id is missing or filtered out. Callers
            // must handle a null result.
            if (query.Count() == 0)
            {
                return null;
            }
            return await base.UpdateAsync(id, input);
        }
    }
}
