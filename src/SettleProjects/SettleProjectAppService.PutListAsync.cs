/*
 * Applies a batch of DTO edits to existing projects and saves them. Each DTO is matched to a
 * project within the cascade-filtered query. When a property-name list is given, only those
 * properties are copied by reflection; otherwise the whole DTO is mapped onto the entity. Matched
 * projects are updated in one repository call and returned as DTOs.
 */
using System.Reflection;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService.EntityFrameworkCore;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Sylavex.ProjectManagement.SettleProjects
{
    /// <summary>
    /// 算账系统基本信息应用服务实现
    /// </summary>
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>,
                                               ISettleProjectAppService
    {
        /// <summary>
        /// NonAction keeps this public method from being exposed as an MVC action.
        /// </summary>
        [NonAction]
        public async Task<PagedResultDto<SettleProjectDto>> PutListAsync(PutListDto input)
        {
            var query = await _repository.GetQueryableAsync();
            // Because the query is filtered first, a DTO naming a project outside the filtered set
            // finds nothing and is skipped.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var changeList = new List<SettleProject>();
            if (input.Props != null)
            {
                Type type = typeof(SettleProject);
                Type dtoType = typeof(SettleProjectDto);
                Type updateDtoType = typeof(CreateUpdateSettleProjectDto);
                foreach (var item in input.Dtos)
                {
                    SettleProject project;
                    // FlagGuid picks the match key: Id when true, Number otherwise; if several
                    // projects share a Number, the first match is used.
                    if (input.FlagGuid)
                    {
                        project = query.FirstOrDefault(x => x.Id == item.Id);
                    }
                    else
                    {
                        project = query.FirstOrDefault(x => x.Number == item.Number);
                    }
                    if (project != null)
                    {
                        // A matched project is listed even if no property is copied below, so an
                        // empty Props list still returns it.
                        changeList.Add(project);
                        foreach (var prop in input.Props)
                        {
                            PropertyInfo entityPropInfo = type.GetProperty(prop);
                            PropertyInfo dtoPropInfo = dtoType.GetProperty(prop); // 获取属性信息
                            PropertyInfo updatePropInfo = updateDtoType.GetProperty(prop);
                            // A name is copied only when it exists on the entity and both DTO
                            // types and the entity's setter is public; any other name is ignored
                            // without error.
                            if (entityPropInfo != null && dtoPropInfo != null && updatePropInfo != null
                                && entityPropInfo.SetMethod != null && entityPropInfo.SetMethod.IsPublic)
                            {
                                var value = dtoPropInfo.GetValue(item); // 获取属性值
                                entityPropInfo.SetValue(project, value);
                            }
                        }
                    }

                }
            }
            else
            {
                // Without Props, matching is by Id whatever FlagGuid says.
                foreach (var item in input.Dtos)
                {
                    var project = query.FirstOrDefault(x => x.Id == item.Id);
                    if (project != null)
                    {
                        ObjectMapper.Map(item, project);
                        changeList.Add(project);
                    }
                }
            }

            await _repository.UpdateManyAsync(changeList);

            var itemDtos = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(changeList);
            // The total count is the number of updated projects: if three of five DTOs match, it
            // is 3.
            return new PagedResultDto<SettleProjectDto>(itemDtos.Count(), itemDtos);
        }
    }
}
