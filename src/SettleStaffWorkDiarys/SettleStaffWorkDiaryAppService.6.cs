using Microsoft.AspNetCore.Authorization;
using Sylavex.CommonService.Dtos.CommonService;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.ObjectMapping;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys;
[Authorize("ProjectManagement.SettleStaffWorkDiary")]
public partial class SettleStaffWorkDiaryAppService : CrudAppService<
        SettleStaffWorkDiary,
        SettleStaffWorkDiaryDto,
        Guid,
        GetInputDto,
        CreateUpdateSettleStaffWorkDiaryDto,
        CreateUpdateSettleStaffWorkDiaryDto>,
    ISettleStaffWorkDiaryAppService
{
    public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> PutList(PutListDto input)
    {
        string[] props = input.Props;
        var dtos = input.Dtos;
        IQueryable<SettleStaffWorkDiary> query = await _repository.GetQueryableAsync().ConfigureAwait(false);
        query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
        var dtoList = new List<SettleStaffWorkDiary>();
        if (props != null)
        {
            var entityType = typeof(SettleStaffWorkDiary);
            var dtoType = typeof(SettleStaffWorkDiaryDto);
            foreach (var item in dtos)
            {
                var order = query.Where(x => x.Id == item.Id).FirstOrDefault();
                if (order != null)
                {
                    dtoList.Add(order);
                    foreach (var prop in props)
                    {
                        var entityProp = entityType.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance);
                        var dtoProp = dtoType.GetProperty(prop, BindingFlags.Public | BindingFlags.Instance);
                        if (entityProp != null && dtoProp != null
                            && entityProp.SetMethod is { IsPublic: true }
                            && dtoProp.GetMethod is { IsPublic: true })
                        {
                            var newVal = dtoProp.GetValue(item);
                            entityProp.SetValue(order, newVal);
                        }
                    }

                }
            }
        }
        else
        {
            foreach (var dto in dtos)
            {
                var order = query.Where(x => x.Id == dto.Id).FirstOrDefault();
                if (order != null)
                {
                    ObjectMapper.Map<SettleStaffWorkDiaryDto, SettleStaffWorkDiary>(dto, order);
                    dtoList.Add(order);
                }
            }
        }

        await _repository.UpdateManyAsync(dtoList).ConfigureAwait(false);

        var outdtos = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(dtoList);

        return new PagedResultDto<SettleStaffWorkDiaryDto>(outdtos.Count(), outdtos);
    }

    public async Task<bool> CreateOrUpdate(int year, Guid? companyId)
    {
        var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
        var qa = _appRepository.GetQueryableAsync();
        var qs = _settleStaffRepository.GetQueryableAsync();
        List<CreateUpdateSettleStaffWorkDiaryDto> diarysCreate = new List<CreateUpdateSettleStaffWorkDiaryDto>();
        List<CreateUpdateSettleStaffWorkDiaryDto> diarysUpdate = new List<CreateUpdateSettleStaffWorkDiaryDto>();
        List<CreateUpdateSettleStaffWorkDiaryDto> diarysInsert = new List<CreateUpdateSettleStaffWorkDiaryDto>();

        var diaryInsert = new CreateUpdateSettleStaffWorkDiaryDto
        {
        
        };
        var diaryUpdate = new CreateUpdateSettleStaffWorkDiaryDto
        {
        
        };
        var diaryCreate = new CreateUpdateSettleStaffWorkDiaryDto
        {

        };


        var assignStaffs = await qa.ConfigureAwait(false);

        assignStaffs = assignStaffs.Where(x => DateTime.Parse(x.StartDate.Value + "-01").Year == year);
        if (companyId!=null)
        {
           assignStaffs= assignStaffs.Where(x => x.HiredCompanyId == companyId);
        }
        var staffs = await qs.ConfigureAwait(false);




        foreach (var staff in staffs)
        {
            foreach (var item in assignStaffs.Where(x => x.StaffName == staff.Name).GroupBy(x => DateTime.Parse(x.StartDate.Value + "-01").Month))
            {
                var endMonth = item.Where(ele => ele.EndDate == null || ele.EndDate == "").OrderByDescending(ele => ele.StartDate).FirstOrDefault();
                if (endMonth is null)
                {

                    endMonth = item.OrderByDescending(x=>x.EndDate).FirstOrDefault();
                    if (DateTime.Now>DateTime.Parse(endMonth.EndDate
                        + "-01"))
                    {
                        continue;
                    }
                   
                }
            
                for (int i = 1; i <= DateTime.DaysInMonth(year, item.Key); i++)
                {
                   var dt =DateTime.Parse(year+"-"+ item.Key +"-"+i);
                    if (dt.DayOfWeek== DayOfWeek.Saturday
                        ||dt.DayOfWeek== DayOfWeek.Sunday)
                    {
                        continue;
                    }
                    var diaryItem = query.Where(x => x.StaffId == staff.Id && x.IdDate == dt).FirstOrDefault();
                    if (diaryItem ==null)
                    {
                        diarysInsert.Add(diaryInsert);
                    }
                    else
                    {
                        diarysUpdate.Add(diaryUpdate);
                    }
       
                }


            }
        }

       await _repository.InsertManyAsync(ObjectMapper.Map<List<CreateUpdateSettleStaffWorkDiaryDto>, List<SettleStaffWorkDiary>>(diarysInsert)).ConfigureAwait(false);
       await  _repository.UpdateManyAsync(ObjectMapper.Map<List<CreateUpdateSettleStaffWorkDiaryDto>, List<SettleStaffWorkDiary>>(diarysUpdate)).ConfigureAwait(false);

        return true;
    }
}
