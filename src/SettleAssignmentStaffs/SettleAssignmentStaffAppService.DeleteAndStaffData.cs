/*
 * Deletes single assignment staff records, creates per-month staff records for an assignment, and
 * deletes staff records in batches. Single and batch deletion first narrow records with
 * FilterByCascadeIds using flagCascadeId, then check GetProjectSettleStatus; a settled project
 * blocks the delete. PostStaffData reads an assignment, builds one create DTO per month from
 * logMonth, and maps the saved results into table DTOs.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.Application.Services;
using Sylavex.CommonService;
using Sylavex.ClassLibrary;
using Volo.Abp.Identity;
using Volo.Abp.Domain.Repositories;
using Sylavex.ProjectManagement.SettleAssignments;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    /// <summary>
    /// 派工作业人员
    /// </summary>
    [Authorize("ProjectManagement.SettleAssignmentStaff")]
    public partial class SettleAssignmentStaffAppService : 
        CrudAppService<
            SettleAssignmentStaff,
            SettleAssignmentStaffDto,
            Guid,
            GetInputDto,
            CreateUpdateSettleAssignmentStaffDto,
            CreateUpdateSettleAssignmentStaffDto
            >, ISettleAssignmentStaffAppService
    {
        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            var query = (await _repository.GetQueryableAsync()).Where(x => x.Id == id);
            // Narrows the lookup to records allowed under flagCascadeId, so an id outside that
            // scope behaves the same as a missing id.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            // A missing or filtered-out id returns without an error, so the caller cannot tell it
            // from a successful delete.
            if (query.Count() == 0) return;
            var assignmentStaff = query.FirstOrDefault(x => x.Id == id);
            // This runs only after the count check, so assignmentStaff is non-null here.
            var isSettle = await _commonAppService.GetProjectSettleStatus(assignmentStaff.ProjectId);
            // A settled project also ends the call silently, and the record stays.
            if (isSettle) return;
            await base.DeleteAsync(id);
        }
        /// <summary>
        /// 添加作业人员
        /// </summary>
        /// <param name="assignmentId"></param>
        /// <param name="staffId"></param>
        /// <param name="year"></param>
        /// <param name="logMonth"></param>
        /// <returns></returns>
        public async Task<List<SettleAssignmentStaffTableDto>> PostStaffData(Guid assignmentId, Guid staffId, int year, int logMonth)
        {
            var query = (await _assignmentRepository.GetQueryableAsync());
            var assignment = query.FirstOrDefault(x => x.Id == assignmentId);
            // An unknown assignmentId returns null rather than an empty list or an exception.
            if (assignment == null) return null;
            var dtos = new List<CreateUpdateSettleAssignmentStaffDto>();
            // Each value from Bit1Get is used as a month number.
            var monthArr = SylavexClassLibrary.Bit1Get(logMonth);
            foreach (var month in monthArr)
            {
                // Values above 12 create no record.
                if (month > 12) continue;
                var dto = new CreateUpdateSettleAssignmentStaffDto();
                dto.Month = month;
                dto.ProjectId = assignment.ProjectId;
                dto.AssignmentId = assignmentId;
                dto.Year = year;
                dto.StaffId = staffId;
                dtos.Add(dto);
            }
            // All months are saved in one PostListAsync call, one record per month for the same staff
            // member and year.
            var result = await PostListAsync(dtos);
            // Only the Items of the save result are mapped and returned.
            return ObjectMapper.Map<List<SettleAssignmentStaffDto>, List<SettleAssignmentStaffTableDto>>(result.Items.ToList());
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<bool> EditBatch(List<SettleAssignmentStaffDto> input)
        {
            var items = ObjectMapper.Map<List<SettleAssignmentStaffDto>, List<SettleAssignmentStaff>>(input);
            var query = items.AsQueryable();
            // The filter runs over the mapped input in memory, so only the items that pass it are
            // deleted.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            foreach (var item in items)
            {
                // The loop checks every mapped item, including ones the filter removed. One
                // settled project returns false before anything is deleted.
                var isSettle = await _commonAppService.GetProjectSettleStatus(item.ProjectId);
                if (isSettle) return false;
            }
            // The delete runs only after every project has passed the settle check.
            await _repository.DeleteManyAsync(query);
            return true;
        }
    }
}
