/*
 * Inserts a batch of settle-project DTOs, skipping any whose NameShort repeats an earlier accepted
 * item in the batch or already exists under the same build company. Accepted items get default
 * build and management companies when none is given, take CascadeId from their build company or
 * matched owner company, and are then mapped to entities, inserted together, and returned as DTOs.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService;
using Sylavex.CommonService.Organizations;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.ObjectMapping;

namespace Sylavex.ProjectManagement.SettleProjects
{
    /// <summary>
    /// 进展款项
    /// </summary>
    [Authorize("ProjectManagement.SettleProject")]  //授权访问
    public partial class SettleProjectAppService :
        CrudAppService<SettleProject, SettleProjectDto, Guid,
            GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>,
            ISettleProjectAppService
    {
        /// <summary>
        /// 批量添加
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [NonAction]
        public async Task<PagedResultDto<SettleProjectDto>> InsertListAsync(List<CreateUpdateSettleProjectDto> input)
        {
            var queryable = await _repository.GetQueryableAsync();
            var orgQueryable = await _orgRepository.GetQueryableAsync();
            // Holds only the accepted DTOs. Both the in-batch duplicate check and the final insert
            // read this list.
            var currentList = new List<CreateUpdateSettleProjectDto>();
            foreach (var dto in input)
            {
                // A DTO rejected because the database already has its name is never added here, so
                // a later DTO with that name is checked against the database again.
                var sameName = currentList.Where(x => x.NameShort == dto.NameShort);
                if (sameName.Any())
                {
                    continue;
                }

                // The default build company id is applied here too, because the DTO's own id is
                // only filled in after this check passes.
                var anyProjectCount = queryable.Where(x => x.BuildCompanyId == (dto.BuildCompanyId ?? Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8")) && x.NameShort == dto.NameShort).Count();
                if (anyProjectCount == 0)
                {
                    // The DTO is a class and is changed in place below, so the caller's input
                    // objects also receive these defaults and lookups.
                    currentList.Add(dto);
                    //team配置
                    if (!dto.BuildCompanyId.HasValue)
                    {
                        dto.BuildCompanyId = Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8");
                        dto.BuildCompanyNameShort = "测试单位";
                    }
                    else
                    {
                        var company = orgQueryable.FirstOrDefault(x => x.Id == dto.BuildCompanyId);
                        if (company != null)
                        {
                            dto.CascadeId = company.CascadeId;
                        }

                    }
                    if (!dto.ManagementCompanyId.HasValue)
                    {
                        dto.ManagementCompanyId = Guid.Parse("3a0d3498-e34f-a374-651e-3245485f5d41");
                        dto.ManagementCompanyNameShort = "水务局";
                    }
                    if (dto.OwnerCompanyNameShort != null)
                    {
                        // Owner companies are searched only among direct children of the build
                        // company. For a DTO that had no build company, that means children of the
                        // default id.
                        var childOrgs = orgQueryable.Where(x => x.Pid == dto.BuildCompanyId);
                        if (childOrgs.Count() > 0)
                        {
                            var ownerCompany = childOrgs.Where(x => x.Name == dto.OwnerCompanyNameShort).FirstOrDefault();
                            if (ownerCompany != null)
                            {
                                dto.OwnerCompanyId = ownerCompany.Id;
                                // Overwrites any CascadeId taken from the build company, so the
                                // owner company's value wins.
                                dto.CascadeId = ownerCompany.CascadeId;
                            }
                            else
                            {
                                // The name gets a trailing "-" when children exist but none
                                // matches. With no children at all, the name is left as given.
                                dto.OwnerCompanyNameShort += "-";
                            }
                        }
                    }
                }
            }
            var currentListEntity = ObjectMapper.Map<List<CreateUpdateSettleProjectDto>, List<SettleProject>>(currentList);
            await _repository.InsertManyAsync(currentListEntity);
            var currentListReturn = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(currentListEntity);
            // The total is the number inserted by this call, not a count across the whole table.
            return new PagedResultDto<SettleProjectDto>(currentListReturn.Count(), currentListReturn);
        }

    }

}
