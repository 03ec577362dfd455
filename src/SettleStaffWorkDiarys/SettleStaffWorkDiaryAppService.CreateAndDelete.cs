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

        private void StaffLogicOr(SettleStaffWorkDiary firstitem, SettleStaffWorkDiary del)
        {
            firstitem.LogJanuary = SylavexClassLibrary.BitLogicOr(firstitem.LogJanuary, del.LogJanuary);
            firstitem.LogFebruary = SylavexClassLibrary.BitLogicOr(firstitem.LogFebruary, del.LogFebruary);
            firstitem.LogMarch = SylavexClassLibrary.BitLogicOr(firstitem.LogMarch, del.LogMarch);
            firstitem.LogApril = SylavexClassLibrary.BitLogicOr(firstitem.LogApril, del.LogApril);
            firstitem.LogMay = SylavexClassLibrary.BitLogicOr(firstitem.LogMay, del.LogMay);
            firstitem.LogJune = SylavexClassLibrary.BitLogicOr(firstitem.LogJune, del.LogJune);
            firstitem.LogJuly = SylavexClassLibrary.BitLogicOr(firstitem.LogJuly, del.LogJuly);
            firstitem.LogAugust = SylavexClassLibrary.BitLogicOr(firstitem.LogAugust, del.LogAugust);
            firstitem.LogSeptember = SylavexClassLibrary.BitLogicOr(firstitem.LogSeptember, del.LogSeptember);
            firstitem.LogOctober = SylavexClassLibrary.BitLogicOr(firstitem.LogOctober, del.LogOctober);
            firstitem.LogNovember = SylavexClassLibrary.BitLogicOr(firstitem.LogNovember, del.LogNovember);
            firstitem.LogDecember = SylavexClassLibrary.BitLogicOr(firstitem.LogDecember, del.LogDecember);
            firstitem.WorkJanuarySum = SylavexClassLibrary.Bit1Get(firstitem.LogJanuary).Count();
            firstitem.WorkFebruarySum = SylavexClassLibrary.Bit1Get(firstitem.LogFebruary).Count();
            firstitem.WorkMarchSum = SylavexClassLibrary.Bit1Get(firstitem.LogMarch).Count();
            firstitem.WorkAprilSum = SylavexClassLibrary.Bit1Get(firstitem.LogApril).Count();
            firstitem.WorkMaySum = SylavexClassLibrary.Bit1Get(firstitem.LogMay).Count();
            firstitem.WorkJuneSum = SylavexClassLibrary.Bit1Get(firstitem.LogJune).Count();
            firstitem.WorkJulySum = SylavexClassLibrary.Bit1Get(firstitem.LogJuly).Count();
            firstitem.WorkAugustSum = SylavexClassLibrary.Bit1Get(firstitem.LogAugust).Count();
            firstitem.WorkSeptemberSum = SylavexClassLibrary.Bit1Get(firstitem.LogSeptember).Count();
            firstitem.WorkOctoberSum = SylavexClassLibrary.Bit1Get(firstitem.LogOctober).Count();
            firstitem.WorkNovemberSum = SylavexClassLibrary.Bit1Get(firstitem.LogNovember).Count();
            firstitem.WorkDecemberSum = SylavexClassLibrary.Bit1Get(firstitem.LogDecember).Count();
        }
        public async override Task<SettleStaffWorkDiaryDto> CreateAsync(CreateUpdateSettleStaffWorkDiaryDto input)
        {
            SettleStaff? staff = null;
            if (string.IsNullOrEmpty(input.CascadeId) && input.StaffId != null)
            {
                staff = (await _settleStaffRepository.GetListAsync(x => x.Id == input.StaffId)).FirstOrDefault();
                if (staff != null)
                {
                    input.CascadeId = staff.CascadeId;
                }
            }
            SettleStaffWorkDiaryDto dto= await base.CreateAsync(input);
            return dto;
        }

        public async override Task DeleteAsync(Guid id)
        {
            IQueryable<SettleStaffWorkDiary> query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);

            if (query.Count() == 0)
                return;
            await base.DeleteAsync(id);
        }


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
            IQueryable<SettleStaffWorkDiary> query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            foreach (SettleStaffWorkDiaryDto item in input)
            {
                SettleStaffWorkDiary firstitem = query.FirstOrDefault(x => x.Id == item.Id);
                if (firstitem == null) continue;
                firstitem.LogJanuary = item.LogJanuary;
                firstitem.LogFebruary = item.LogFebruary;
                firstitem.LogMarch = item.LogMarch;
                firstitem.LogApril = item.LogApril;
                firstitem.LogMay = item.LogMay;
                firstitem.LogJune = item.LogJune;
                firstitem.LogJuly = item.LogJuly;
                firstitem.LogAugust = item.LogAugust;
                firstitem.LogSeptember = item.LogSeptember;
                firstitem.LogOctober = item.LogOctober;
                firstitem.LogNovember = item.LogNovember;
                firstitem.LogDecember = item.LogDecember;
                firstitem.WorkJanuarySum = SylavexClassLibrary.Bit1Get(item.LogJanuary).Count();
                firstitem.WorkFebruarySum = SylavexClassLibrary.Bit1Get(item.LogFebruary).Count();
                firstitem.WorkMarchSum = SylavexClassLibrary.Bit1Get(item.LogMarch).Count();
                firstitem.WorkAprilSum = SylavexClassLibrary.Bit1Get(item.LogApril).Count();
                firstitem.WorkMaySum = SylavexClassLibrary.Bit1Get(item.LogMay).Count();
                firstitem.WorkJuneSum = SylavexClassLibrary.Bit1Get(item.LogJune).Count();
                firstitem.WorkJulySum = SylavexClassLibrary.Bit1Get(item.LogJuly).Count();
                firstitem.WorkAugustSum = SylavexClassLibrary.Bit1Get(item.LogAugust).Count();
                firstitem.WorkSeptemberSum = SylavexClassLibrary.Bit1Get(item.LogSeptember).Count();
                firstitem.WorkOctoberSum = SylavexClassLibrary.Bit1Get(item.LogOctober).Count();
                firstitem.WorkNovemberSum = SylavexClassLibrary.Bit1Get(item.LogNovember).Count();
                firstitem.WorkDecemberSum = SylavexClassLibrary.Bit1Get(item.LogDecember).Count();

                list.Add(firstitem);
            };
            if (list.Count != 0)
                await _repository.UpdateManyAsync(list);

            return true;
        }
    }
}
