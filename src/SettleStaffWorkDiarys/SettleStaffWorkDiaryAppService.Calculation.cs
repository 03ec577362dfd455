/*
 * Rebuilds yearly staff work diaries from assignment rows. Each row carries a staff, a year, a
 * month and a log, and its log is merged into that month of a per-staff, per-year diary, whose
 * work sum for the month is then recounted from the merged log. SaveByProject gathers one
 * project's rows and merges the result into any stored diary through StaffLogicOr. RefreshCalSave
 * recomputes one year for one company's staff and overwrites stored diaries. Both use
 * StaffWorkSwitchCal for the month step and send diaries with no stored row to PostList, while
 * CheckDuplicates folds diaries sharing a staff and year into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ClassLibrary;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    [Authorize("ProjectManagement.SettleStaffWorkDiary")]
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<
            SettleStaffWorkDiary,
            SettleStaffWorkDiaryDto,
            Guid,
            GetInputDto,
            CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>,
        ISettleStaffWorkDiaryAppService
    {
        /// <summary>
        /// Builds diaries for one project keyed by staff and year, then merges each into the stored
        /// diary with the same key or queues it for creation; returns true when done.
        /// </summary>
        public async Task<bool> SaveByProject(Guid projectId)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var assignmentStaffQuery = (await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false))
                .Where(x => x.ProjectId == projectId);
            // Ordering by year and month before grouping by staff feeds each staff's rows in
            // calendar order; dtos are keyed by staff and year, so a staff working across two
            // years gets two dtos.
            var assignmentStaffGroup = assignmentStaffQuery.OrderBy(x => x.Year).ThenBy(x => x.Month).GroupBy(x => x.StaffId);
            var itemDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var group in assignmentStaffGroup)
            {
                foreach (var assignmentStaff in group)
                {
                    // Linear search over the dtos built so far: a staff with rows in all 12 months
                    // of one year creates the dto on the first row and finds it again on the other
                    // 11.
                    var dto = itemDtos.FirstOrDefault(x => x.StaffId == assignmentStaff.StaffId && x.Year == assignmentStaff.Year);
                    if (dto == null)
                    {
                        dto = new() { StaffId = assignmentStaff.StaffId, StaffName = assignmentStaff.StaffName, Year = assignmentStaff.Year };
                        itemDtos.Add(dto);
                    }
                    StaffWorkSwitchCal(assignmentStaff, dto);
                }
            }

            var putDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            var postDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var dto in itemDtos)
            {
                // Only the first stored diary for the staff and year is merged into; any further
                // duplicates are left for CheckDuplicates.
                var stored = query.FirstOrDefault(x => x.StaffId == dto.StaffId && x.Year == dto.Year);
                if (stored == null)
                {
                    postDtos.Add(dto);
                }
                else
                {
                    // The fresh dto becomes an entity so StaffLogicOr can combine it with the
                    // stored one, and the result is mapped back to a dto before being copied onto
                    // the stored entity.
                    var diary = ObjectMapper.Map<CreateUpdateSettleStaffWorkDiaryDto, SettleStaffWorkDiary>(dto);
                    StaffLogicOr(diary, stored);
                    var dtoResult = ObjectMapper.Map<SettleStaffWorkDiary, CreateUpdateSettleStaffWorkDiaryDto>(diary);
                    // The stored log keeps its cascade id and company.
                    dtoResult.CascadeId = stored.CascadeId;
                    dtoResult.CompanyId = stored.CompanyId;
                    // Writes the merged values onto the queried entity itself rather than creating
                    // a new row.
                    ObjectMapper.Map(dtoResult, stored);
                }
            }
            // Only diaries with no stored row reach PostList, and an empty list skips the call.
            if (postDtos.Count() > 0) await PostList(postDtos).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Runs SaveByProject for each project one after another, awaiting each, so an exception in
        /// one project stops the projects after it.
        /// </summary>
        private async Task<bool> SaveByAllProjects()
        {
            var projects = await _settleProjectRepository.GetQueryableAsync().ConfigureAwait(false);
            foreach (var project in projects)
            {
                await SaveByProject(project.Id).ConfigureAwait(false);
            }
            return true;
        }

        /// <summary>
        /// Routes one assignment row to its month: the row's LogAssignment is combined into that
        /// month's log with BitLogicOr, and the month's sum is recounted from the result through
        /// Bit1Get, so the sum always follows the merged log rather than being added to. A Month
        /// outside 1 to 12 falls into default and changes nothing.
        /// </summary>
        private void StaffWorkSwitchCal(SettleAssignmentStaff assignmentStaff, CreateUpdateSettleStaffWorkDiaryDto dto)
        {
            switch (assignmentStaff.Month)
            {
                case 1:
                    dto.LogJanuary = dto.LogJanuary.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkJanuarySum = dto.LogJanuary.Bit1Get().Count();
                    break;

                case 2:
                    dto.LogFebruary = dto.LogFebruary.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkFebruarySum = dto.LogFebruary.Bit1Get().Count();
                    break;

                case 3:
                    dto.LogMarch = dto.LogMarch.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkMarchSum = dto.LogMarch.Bit1Get().Count();
                    break;

                case 4:
                    dto.LogApril = dto.LogApril.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkAprilSum = dto.LogApril.Bit1Get().Count();
                    break;
                case 5:
                    dto.LogMay = dto.LogMay.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkMaySum = dto.LogMay.Bit1Get().Count();
                    break;
                case 6:
                    dto.LogJune = dto.LogJune.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkJuneSum = dto.LogJune.Bit1Get().Count();
                    break;
                case 7:
                    dto.LogJuly = dto.LogJuly.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkJulySum = dto.LogJuly.Bit1Get().Count();
                    break;
                case 8:
                    dto.LogAugust = dto.LogAugust.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkAugustSum = dto.LogAugust.Bit1Get().Count();
                    break;
                case 9:
                    dto.LogSeptember = dto.LogSeptember.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkSeptemberSum = dto.LogSeptember.Bit1Get().Count();
                    break;
                case 10:
                    dto.LogOctober = dto.LogOctober.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkOctoberSum = dto.LogOctober.Bit1Get().Count();
                    break;
                case 11:
                    dto.LogNovember = dto.LogNovember.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkNovemberSum = dto.LogNovember.Bit1Get().Count();
                    break;
                case 12:
                    dto.LogDecember = dto.LogDecember.BitLogicOr(assignmentStaff.LogAssignment);
                    dto.WorkDecemberSum = dto.LogDecember.Bit1Get().Count();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Recomputes every diary of one year for one company's staff from that year's assignment
        /// rows, then writes them without merging into what was stored; needs the Update permission
        /// on top of the class-level one.
        /// </summary>
        [Authorize("ProjectManagement.SettleStaffWorkDiary.Update")]
        public async Task<bool> RefreshCalSave(int year, Guid? companyId)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false);
            assignmentStaffQuery = assignmentStaffQuery.Where(x => x.Year == year);
            var staffQuery = await _settleStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            // Staff are filtered by company, while assignment rows are filtered only by year here
            // and by staff id below, not by project.
            staffQuery = staffQuery.Where(x => x.CompanyId == companyId);
            var itemDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var staff in staffQuery)
            {
                // This stays a query, so Any and the grouping below each run it.
                var assignmentStaffs = assignmentStaffQuery.Where(x => x.StaffId == staff.Id);
                var dto = itemDtos.FirstOrDefault(x => x.StaffId == staff.Id);
                // && binds tighter than ||, so a new dto is made when none exists for the staff,
                // or when the staff has no assignments this year and FlagWorking is set; otherwise
                // only the existing dto's cascade id is refreshed. Staff with no assignments still
                // get a dto, so their diary is saved with nothing merged in.
                if (dto == null || !assignmentStaffs.Any() && staff.FlagWorking)
                {
                    dto = new() { StaffId = staff.Id, StaffName = staff.Name, CascadeId = staff.CascadeId, CompanyId = companyId, Year = year };
                    itemDtos.Add(dto);
                }
                else dto.CascadeId = staff.CascadeId;

                // After the year filter all rows fall into one year group; month grouping only
                // decides which rows are merged together, and every row still passes through
                // StaffWorkSwitchCal.
                var staffYearGroup = assignmentStaffs.GroupBy(x => x.Year);
                foreach (var staffYear in staffYearGroup)
                {
                    var staffMonthGroup = staffYear.GroupBy(x => x.Month);
                    foreach (var staffMonth in staffMonthGroup)
                    {
                        foreach (var assignmentStaff in staffMonth)
                        {
                            StaffWorkSwitchCal(assignmentStaff, dto);
                        }
                    }
                }
            }

            var putDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            var postDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var dto in itemDtos)
            {
                // Same staff-and-year key as in SaveByProject; only the first match is updated.
                var stored = query.FirstOrDefault(x => x.StaffId == dto.StaffId && x.Year == dto.Year);
                if (stored == null)
                {
                    postDtos.Add(dto);
                }
                else
                {
                    // Unlike SaveByProject there is no StaffLogicOr here, so stored logs and sums
                    // are replaced by the recomputed ones; the round trip through the entity
                    // applies the same mappings before the copy onto stored.
                    var diary = ObjectMapper.Map<CreateUpdateSettleStaffWorkDiaryDto, SettleStaffWorkDiary>(dto);
                    var dtoResult = ObjectMapper.Map<SettleStaffWorkDiary, CreateUpdateSettleStaffWorkDiaryDto>(diary);
                    // The stored diary takes the requested company, while its cascade id comes
                    // from the staff record set on the dto above.
                    dtoResult.CompanyId = companyId;
                    ObjectMapper.Map(dtoResult, stored);
                }
            }
            if (postDtos.Count() > 0) await PostList(postDtos).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Finds diaries that share a staff and a year, keeps one of each set, merges the others
        /// into it with StaffLogicOr and deletes them.
        /// </summary>
        public async Task<bool> CheckDuplicates()
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var groups = query.GroupBy(x => x.StaffId);
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false);

            List<SettleStaffWorkDiary> dupItems = new();
            List<SettleStaffWorkDiary> dupDeletes = new();
            foreach (var group in groups)
            {
                var yearGroups = group.GroupBy(x => x.Year);
                foreach (var yearGroup in yearGroups)
                {
                    if (yearGroup.Count() > 1)
                    {
                        // No ordering is applied, so which record is kept depends on the order the
                        // query yields; as in SaveByProject, the record passed first to
                        // StaffLogicOr is the one saved afterwards.
                        var firstitem = yearGroup.FirstOrDefault();
                        dupItems.Add(firstitem);
                        var delItems = yearGroup.Where(x => x.Id != firstitem.Id);
                        foreach (var del in delItems)
                        {
                            StaffLogicOr(firstitem, del);
                            dupDeletes.Add(del);
                        }

                    }
                }
            }
            // Kept records are updated with their merged values before the merged-away rows are
            // deleted.
            await _repository.UpdateManyAsync(dupItems).ConfigureAwait(false);
            await _repository.DeleteManyAsync(dupDeletes).ConfigureAwait(false);
            return true;
        }
    }


}
