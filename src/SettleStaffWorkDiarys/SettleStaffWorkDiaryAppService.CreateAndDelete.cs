/*
 * Application-service members that create, delete and bulk-update staff work diaries, each of
 * which holds twelve monthly log values and twelve matching monthly sums. Create fills a missing
 * cascade id from the linked staff record before handing off to the base CRUD create. Delete and
 * the bulk update first narrow the repository query with the common service's cascade filter under
 * flagCascadeId, so rows outside that filter are neither deleted nor updated. Wherever logs are
 * written, each month's sum is recomputed from the new log, so logs and sums stay consistent.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    [Authorize("ProjectManagement.SettleStaffWorkDiary")]
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary, SettleStaffWorkDiaryDto, Guid, GetInputDto, CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>, ISettleStaffWorkDiaryAppService
    {

        /// <summary>
        /// Merges other's monthly logs into diary in place with BitLogicOr, month by month; other
        /// is only read.
        /// </summary>
        private void StaffLogicOr(SettleStaffWorkDiary diary, SettleStaffWorkDiary other)
        {
            diary.LogJanuary = SylavexClassLibrary.BitLogicOr(diary.LogJanuary, other.LogJanuary);
            diary.LogFebruary = SylavexClassLibrary.BitLogicOr(diary.LogFebruary, other.LogFebruary);
            diary.LogMarch = SylavexClassLibrary.BitLogicOr(diary.LogMarch, other.LogMarch);
            diary.LogApril = SylavexClassLibrary.BitLogicOr(diary.LogApril, other.LogApril);
            diary.LogMay = SylavexClassLibrary.BitLogicOr(diary.LogMay, other.LogMay);
            diary.LogJune = SylavexClassLibrary.BitLogicOr(diary.LogJune, other.LogJune);
            diary.LogJuly = SylavexClassLibrary.BitLogicOr(diary.LogJuly, other.LogJuly);
            diary.LogAugust = SylavexClassLibrary.BitLogicOr(diary.LogAugust, other.LogAugust);
            diary.LogSeptember = SylavexClassLibrary.BitLogicOr(diary.LogSeptember, other.LogSeptember);
            diary.LogOctober = SylavexClassLibrary.BitLogicOr(diary.LogOctober, other.LogOctober);
            diary.LogNovember = SylavexClassLibrary.BitLogicOr(diary.LogNovember, other.LogNovember);
            diary.LogDecember = SylavexClassLibrary.BitLogicOr(diary.LogDecember, other.LogDecember);
            // Sums are recomputed only after all twelve logs are merged, so each sum is the count
            // of items Bit1Get yields for the merged log, not for either original; reordering
            // these blocks would leave stale sums.
            diary.WorkJanuarySum = SylavexClassLibrary.Bit1Get(diary.LogJanuary).Count();
            diary.WorkFebruarySum = SylavexClassLibrary.Bit1Get(diary.LogFebruary).Count();
            diary.WorkMarchSum = SylavexClassLibrary.Bit1Get(diary.LogMarch).Count();
            diary.WorkAprilSum = SylavexClassLibrary.Bit1Get(diary.LogApril).Count();
            diary.WorkMaySum = SylavexClassLibrary.Bit1Get(diary.LogMay).Count();
            diary.WorkJuneSum = SylavexClassLibrary.Bit1Get(diary.LogJune).Count();
            diary.WorkJulySum = SylavexClassLibrary.Bit1Get(diary.LogJuly).Count();
            diary.WorkAugustSum = SylavexClassLibrary.Bit1Get(diary.LogAugust).Count();
            diary.WorkSeptemberSum = SylavexClassLibrary.Bit1Get(diary.LogSeptember).Count();
            diary.WorkOctoberSum = SylavexClassLibrary.Bit1Get(diary.LogOctober).Count();
            diary.WorkNovemberSum = SylavexClassLibrary.Bit1Get(diary.LogNovember).Count();
            diary.WorkDecemberSum = SylavexClassLibrary.Bit1Get(diary.LogDecember).Count();
        }
        public async override Task<SettleStaffWorkDiaryDto> CreateAsync(CreateUpdateSettleStaffWorkDiaryDto input)
        {
            // The staff lookup only runs when the caller supplied a StaffId but no CascadeId; a
            // caller-supplied CascadeId is never overwritten.
            SettleStaff? staff = null;
            if (string.IsNullOrEmpty(input.CascadeId) && input.StaffId != null)
            {
                // GetListAsync with an Id predicate followed by FirstOrDefault yields null when no
                // staff matches, and CascadeId then stays null or empty.
                staff = (await _settleStaffRepository.GetListAsync(x => x.Id == input.StaffId)).FirstOrDefault();
                if (staff != null)
                {
                    input.CascadeId = staff.CascadeId;
                }
            }
            // Mapping and insertion are left to the base CrudAppService, which receives the input
            // with any copied CascadeId.
            SettleStaffWorkDiaryDto dto = await base.CreateAsync(input);
            return dto;
        }

        public async override Task DeleteAsync(Guid id)
        {
            // Confirms that the row is visible under the cascade filter before deleting it.
            IQueryable<SettleStaffWorkDiary> query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);

            // When the id does not exist or the cascade filter hides it, the method returns
            // without deleting and without raising an error, so callers cannot tell the two cases
            // apart.
            if (query.Count() == 0)
                return;
            await base.DeleteAsync(id);
        }


        /// <summary>
        /// Holds year, company, department, title level and working status values as strings, apart
        /// from the integer year.
        /// </summary>
        private class SelectTypesDto
        {
            public int Year { get; set; }
            public string CompanyId { get; set; }
            public string DepartmentId { get; set; }
            public string TitleLevel { get; set; }
            public string WorkingStatus { get; set; }
        }

        public class PutListDto
        {
            public List<SettleStaffWorkDiaryDto> Dtos { get; set; }
            /// <summary>
            /// Props defaults to null and FlagGuid to true when a caller leaves them unset.
            /// </summary>
            public string[] Props { get; set; } = null;
            public bool FlagGuid { get; set; } = true;
        }

        /// <summary>
        /// 批量修改数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async virtual Task<bool> PutListAsync(List<SettleStaffWorkDiaryDto> input)
        {
            List<SettleStaffWorkDiary> list = new();
            // The filtered query is built once and reused for every item; each FirstOrDefault
            // below still runs its own lookup against it.
            IQueryable<SettleStaffWorkDiary> query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            foreach (SettleStaffWorkDiaryDto item in input)
            {
                SettleStaffWorkDiary diary = query.FirstOrDefault(x => x.Id == item.Id);
                // Ids that do not exist or fall outside the cascade filter are skipped silently
                // rather than failing the batch.
                if (diary == null) continue;
                // All twelve logs are replaced outright with the DTO's values; nothing is merged
                // as in StaffLogicOr.
                diary.LogJanuary = item.LogJanuary;
                diary.LogFebruary = item.LogFebruary;
                diary.LogMarch = item.LogMarch;
                diary.LogApril = item.LogApril;
                diary.LogMay = item.LogMay;
                diary.LogJune = item.LogJune;
                diary.LogJuly = item.LogJuly;
                diary.LogAugust = item.LogAugust;
                diary.LogSeptember = item.LogSeptember;
                diary.LogOctober = item.LogOctober;
                diary.LogNovember = item.LogNovember;
                diary.LogDecember = item.LogDecember;
                // Each sum is the count of items Bit1Get yields for the incoming log, so with one
                // log whose Bit1Get result has 3 items, that month's sum becomes 3.
                diary.WorkJanuarySum = SylavexClassLibrary.Bit1Get(item.LogJanuary).Count();
                diary.WorkFebruarySum = SylavexClassLibrary.Bit1Get(item.LogFebruary).Count();
                diary.WorkMarchSum = SylavexClassLibrary.Bit1Get(item.LogMarch).Count();
                diary.WorkAprilSum = SylavexClassLibrary.Bit1Get(item.LogApril).Count();
                diary.WorkMaySum = SylavexClassLibrary.Bit1Get(item.LogMay).Count();
                diary.WorkJuneSum = SylavexClassLibrary.Bit1Get(item.LogJune).Count();
                diary.WorkJulySum = SylavexClassLibrary.Bit1Get(item.LogJuly).Count();
                diary.WorkAugustSum = SylavexClassLibrary.Bit1Get(item.LogAugust).Count();
                diary.WorkSeptemberSum = SylavexClassLibrary.Bit1Get(item.LogSeptember).Count();
                diary.WorkOctoberSum = SylavexClassLibrary.Bit1Get(item.LogOctober).Count();
                diary.WorkNovemberSum = SylavexClassLibrary.Bit1Get(item.LogNovember).Count();
                diary.WorkDecemberSum = SylavexClassLibrary.Bit1Get(item.LogDecember).Count();

                list.Add(diary);
            }
            // Updates every collected entity in a single UpdateManyAsync call, which is skipped
            // when no item matched.
            if (list.Count != 0)
                await _repository.UpdateManyAsync(list);

            // Returns true even when every item was skipped, so the result does not show whether
            // any row changed.
            return true;
        }
    }
}
