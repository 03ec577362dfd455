/*
 * Maintains staff work-hour records for assignments. It can move records from one staff member to
 * another, merge duplicate month rows, delete rows with no logged work and generate one row per
 * month from a month bitmask. It also overrides creation to fill in a missing cascade id from the
 * project and to refuse creation on a settled project. Each method takes a repository queryable,
 * narrows it with filters, then updates, deletes or creates rows. GenWrokStaff creates its rows
 * through PostListAsync.
 */
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.ProjectManagement.Commons;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    public partial class SettleAssignmentStaffAppService : CrudAppService<SettleAssignmentStaff, SettleAssignmentStaffDto, Guid, GetInputDto, CreateUpdateSettleAssignmentStaffDto,
     CreateUpdateSettleAssignmentStaffDto>, ISettleAssignmentStaffAppService
    {

        /// <summary>
        /// Pairs an optional project id with an optional assignment id.
        /// </summary>
        class SelectTypesDto
        {
            public Guid? ProjectId { get; set; }

            public Guid? AssignmentId { get; set; }


        }


        /// <summary>
        /// 工时替换
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignmentStaff.Update")]
        public async Task<bool> PutStaffReplace(Guid replaceId, Guid staffId, Guid assignmentId, DateTime? stateDate = null, DateTime? endDate = null)
        {
            // The replacement staff member is looked up first, so a missing staff id returns false
            // before any record is touched.
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);
            staffQuery = staffQuery.Where(x => x.Id == staffId);
            var staff = staffQuery.FirstOrDefault();
            if (staff == null) return false;
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // Selects the rows of the staff member being replaced (replaceId) on this assignment.
            query = query.Where(x => x.AssignmentId == assignmentId && x.StaffId == replaceId);
            // The month window applies only when rows exist and both bounds are given; otherwise
            // every matching row is reassigned. Both sides are reduced to the first of the month,
            // so days are ignored: a start in mid-March and an end early in May keep the March,
            // April and May rows.
            if (query.Count() > 0 && stateDate != null && endDate != null)
            {
                query = query.Where(x => (new DateTime(x.Year, x.Month, 1)) >= (new DateTime(stateDate.Value.Year, stateDate.Value.Month, 1)));
                query = query.Where(x => (new DateTime(x.Year, x.Month, 1)) <= (new DateTime(endDate.Value.Year, endDate.Value.Month, 1)));
            }


            // Each selected row takes the new staff id and the looked-up name; true is returned
            // even when no row matched.
            foreach (var item in query)
            {
                item.StaffId = staffId;
                item.StaffName = staff.Name;
            }
            return true;
        }



        /// <summary>
        /// 工时合并覆盖
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignmentStaff.Update")]
        public async Task<bool> PutMergeAssignmentStaff(Guid assignmentId)
        {
            // Gathers the surplus rows that are deleted once all groups have been scanned.
            var mergeList = new List<SettleAssignmentStaff>();
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.AssignmentId == assignmentId);
            // Grouping by staff, then year, then month finds rows that share one staff-month; the
            // first row of each such group survives.
            var staffGroup = query.GroupBy(x => x.StaffId);
            foreach (var staffRows in staffGroup)
            {
                var yearGroup = staffRows.GroupBy(x => x.Year);
                foreach (var year in yearGroup)
                {
                    var monthGroup = year.GroupBy(x => x.Month);
                    foreach (var month in monthGroup)
                    {
                        if (month.Count() > 1)
                        {
                             var first = month.ElementAt(0);
                            for (var i = 1; i < month.Count(); i++)
                            {
                                var merge = month.ElementAt(i);
                                mergeList.Add(merge);
                                // Each duplicate's LogAssignment is folded into the surviving row
                                // through BitLogicOr before the duplicate is queued for deletion.
                                first.LogAssignment = SylavexClassLibrary.BitLogicOr(first.LogAssignment, merge.LogAssignment);
                            }
                        }
                    }
                }
            }


            // Only the surplus rows are removed, and true is returned even when there were no
            // duplicates.
            await _repository.DeleteManyAsync(mergeList).ConfigureAwait(false);

            return true;
        }
        /// <summary>
        /// 删除无工时人员
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignmentStaff.Delete")]
        [HttpDelete]
        public async Task<bool> DelNoWorkStaff(Guid id, bool flagProject = true)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // The cascade filter from the common service is applied before the project or
            // assignment filter.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            // flagProject decides whether id is matched as a project id or as an assignment id.
            if (flagProject)
                query = query.Where(x => x.ProjectId == id);
            else
                query = query.Where(x => x.AssignmentId == id);
            // Returns false when nothing is in scope or when no in-scope row has a zero
            // LogAssignment; true comes only after deletion.
            if (query.Count() == 0) return false;
            var items = query.Where(x => x.LogAssignment == 0);
            if (items.Count() == 0) return false;
            await _repository.DeleteManyAsync(items).ConfigureAwait(false);
            return true;

        }
        /// <summary>
        /// 生成任务
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignmentStaff.Create")]
        public async Task<List<SettleAssignmentStaffTableDto>> GenWrokStaff(Guid assignmentId, Guid staffId, int year, int logMonth)
        {
            var assignmentQuery = await _assignmentRepository.GetQueryableAsync().ConfigureAwait(false);
            var assignment = assignmentQuery.FirstOrDefault(x => x.Id == assignmentId);
            if (assignment == null) return null;
            var itemDtos = new List<CreateUpdateSettleAssignmentStaffDto>();
            // Bit1Get turns the logMonth bitmask into numbers used as months; any number above 12
            // is skipped.
            var monthArr = SylavexClassLibrary.Bit1Get(logMonth);
            foreach (var month in monthArr)
            {
                if (month > 12) continue;
                var cuDto = new CreateUpdateSettleAssignmentStaffDto();
                cuDto.Month = month;
                cuDto.ProjectId = assignment.ProjectId;
                cuDto.AssignmentId = assignmentId;
                cuDto.Year = year;
                cuDto.StaffId = staffId;
                itemDtos.Add(cuDto);
            }

            // Records are created through PostListAsync, so no staff name is set on them here.
            var dtos = await PostListAsync(itemDtos).ConfigureAwait(false);


            // The created rows are mapped to table DTOs. An unknown assignment returns null before
            // anything is created.
            return ObjectMapper.Map<List<SettleAssignmentStaffDto>, List<SettleAssignmentStaffTableDto>>(dtos.Items.ToList());

        }

        public async override Task<SettleAssignmentStaffDto> CreateAsync(CreateUpdateSettleAssignmentStaffDto input)
        {

            // A missing CascadeId is copied from the project; if the project is not found, the
            // input is left unchanged.
            if (string.IsNullOrEmpty(input.CascadeId) && input.ProjectId != null)
            {
                var projects = await _settleProjectRepository.GetListAsync(x => x.Id == input.ProjectId).ConfigureAwait(false);
                var project = projects.FirstOrDefault();

                if (project != null)
                {
                    input.CascadeId = project.CascadeId;
                } 
            }
            // When GetProjectSettleStatus reports the project as settled, null is returned and no
            // record is created.
            var flagSettle = await _commonAppService.GetProjectSettleStatus(input.ProjectId).ConfigureAwait(false);
            if (flagSettle) return null;
            return await base.CreateAsync(input).ConfigureAwait(false);
        }

       

        /// <summary>
        /// Holds a list of DTOs, an optional property-name array (null by default) and a FlagGuid
        /// flag (true by default).
        /// </summary>
        public class PutListDto
        {
            public List<SettleAssignmentStaffDto> Dtos { get; set; }

            public string[] Props { get; set; } = null;

            public bool FlagGuid { get; set; } = true;

        }

      



    }
}
