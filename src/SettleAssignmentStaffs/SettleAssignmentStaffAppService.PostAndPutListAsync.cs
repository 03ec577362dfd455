using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Volo.Abp.Domain.Repositories;
using Sylavex.ProjectManagement.SettleStaffs;
using Microsoft.AspNetCore.Http.Features;
using System.Threading.Tasks;
using Sylavex.CommonService.EntityFrameworkCore;
using System.Linq.Dynamic.Core;
using Volo.Abp.Application.Dtos;
using Volo.Abp.ObjectMapping;
using System.Net.Http;
using Microsoft.Extensions.Options;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    public partial class SettleAssignmentStaffAppService : CrudAppService<SettleAssignmentStaff, SettleAssignmentStaffDto, Guid, GetInputDto, CreateUpdateSettleAssignmentStaffDto, CreateUpdateSettleAssignmentStaffDto>,
        ISettleAssignmentStaffAppService
    {
        /// <summary>
        /// List表新增
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<SettleAssignmentStaffDto>> PostListAsync(List<CreateUpdateSettleAssignmentStaffDto> input)
        {

            // The project is taken from the first item only, so every item in the batch is treated
            // as belonging to that project; an empty list gives an empty result.
            if (input.Count == 0) return new PagedResultDto<SettleAssignmentStaffDto>();
            var project = (await _settleProjectRepository.GetQueryableAsync()).FirstOrDefault(x => x.Id == input[0].ProjectId);
            if (project == null) return null;
            var isDone = await _commonAppService.GetProjectSettleStatus(project.Id);
            // Nothing is inserted once the project's settlement is done.
            if (isDone) return null;
            var query = await _repository.GetQueryableAsync();
            var staffQuery = await _staffRepository.GetQueryableAsync();
            var copyList = new List<CreateUpdateSettleAssignmentStaffDto>();
            foreach (var dto in input)
            {
                // Without an id, staff are matched by name within the project's building company;
                // an empty name is never looked up.
                if (dto.StaffId == null)
                {
                    if (dto.StaffName != "")
                    {
                        var staff = staffQuery.FirstOrDefault(x =>
                            x.Name == dto.StaffName && x.CompanyId == project.BuildCompanyId);
                        if (staff != null)
                        {
                            dto.StaffId = staff.Id;
                        }
                    }
                }
                else
                {
                    var staff = staffQuery.FirstOrDefault(x =>
                        x.Id == dto.StaffId);
                    // An unknown id is cleared, so the item is dropped below.
                    if (staff != null) dto.StaffName = staff.Name;
                    else dto.StaffId = null;
                }
                dto.CascadeId = project.CascadeId;
                // Duplicates are found by assignment, staff name, year and month against stored
                // rows only; two identical items in the same input are both inserted.
                var stored = query.FirstOrDefault(x => x.AssignmentId == dto.AssignmentId && x.StaffName == dto.StaffName && x.Year == dto.Year && x.Month == dto.Month);
                // Only new items with a resolved staff id are kept.
                if (stored == null && dto.StaffId != null) copyList.Add(dto);
            }
            var items = ObjectMapper.Map<List<CreateUpdateSettleAssignmentStaffDto>, List<SettleAssignmentStaff>>(copyList);
            await _repository.InsertManyAsync(items);
            var itemDtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(items);
            return new PagedResultDto<SettleAssignmentStaffDto>(itemDtos.Count(), itemDtos);

        }
        /// <summary>
        /// List表新修改
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<PagedResultDto<SettleAssignmentStaffDto>> PutListAsync(PutListDto input)
        {
            // These are the only fields the bulk edit compares and copies.
            var props = new string[] { "StaffName", "Cost", "RealDays", "Duty", "AchieveNum" };
            var changedDtos = new List<SettleAssignmentStaffDto>();
            var changeList = new List<SettleAssignmentStaff>();
            

            var query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var changed = false;

            foreach (var dto in input.Dtos)
            {
                var entity = query.FirstOrDefault(x => x.Id == dto.Id);
                // Ids that are not found are skipped silently.
                if (entity == null) continue;
                // A settled project keeps its records unchanged.
                if (await _commonAppService.GetProjectSettleStatus(entity.ProjectId)) continue;
                foreach (var prop in props)
                {
                    if (prop == "StaffName")
                    {
                        if (dto.StaffName != entity.StaffName)
                        {
                            entity.StaffName = dto.StaffName;
                            changed = true;
                        }
                    }
                    else
                    {
                        var dtoProp = typeof(SettleAssignmentStaffDto).GetProperty(prop);
                        var entityProp = typeof(SettleAssignmentStaff).GetProperty(prop);
                        // Both values are converted to the entity property's type before
                        // comparing, so a DTO value of a different numeric type still compares
                        // equal when the amounts match.
                        dynamic dtoValue = Convert.ChangeType(dtoProp.GetValue(dto, null), entityProp.PropertyType);
                        dynamic entityValue = Convert.ChangeType(entityProp.GetValue(entity, null), entityProp.PropertyType);
                        if (dtoValue != entityValue)
                        {
                            // The entity is overwritten with the DTO value, converted to the
                            // entity property's type.
                            entityProp.SetValue(entity, Convert.ChangeType(dtoProp.GetValue(dto, null), entityProp.PropertyType));
                            changed = true;
                            if (prop == "Cost")
                            {
                                if (dto.StaffId == null)
                                {
                                    // With no StaffId, staff are looked up by name alone, with no
                                    // company filter; only a name held by one staff member gives an id.
                                    var staffs = await _staffRepository.GetListAsync(x => x.Name == entity.StaffName);
                                    if (staffs.Count == 1) dto.StaffId = staffs[0].Id;
                                }
                                // A changed Cost adds the entity here and again below, so the same
                                // entity can appear twice in the update list.
                                changeList.Add(entity);
                            }
                            if (prop == "RealDays")
                            {
                                // Cost is handled before RealDays in the props order, so a cost
                                // recalculated here updates only the returned DTO; the entity
                                // keeps the cost written in the Cost step. Example: 3 real days at
                                // a daily pay of 200 gives 600.
                                if (dto.Cost != entity.Cost) dto.Cost = dto.RealDays * entity.DailyPay;
                            }

                        }
                    }
                }
                if (changed)
                {
                    changeList.Add(entity);
                    dto.CascadeId = entity.CascadeId;
                    changedDtos.Add(dto);
                }
                // The change flag is reset for each record.
                changed = false;
            }
            // Only the records that changed are saved, and the returned page holds only their
            // DTOs.
            await _repository.UpdateManyAsync(changeList);
            return new PagedResultDto<SettleAssignmentStaffDto>(changedDtos.Count(), changedDtos);
        }

    }
}
