using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService;
using Sylavex.CommonService.Organizations;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ClassLibrary;
using Sylavex.ProjectManagement.Infrastructure;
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
using Volo.Abp.Guids;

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
        public async Task<PagedResultDto<SettleProjectDto>> InsertListAsync(List<CreateUpdateSettleProjectDto> input)
        {
            var queryable = await _repository.GetQueryableAsync();
            var orgQueryable = await _orgRepository.GetQueryableAsync();
            var currentList = new List<CreateUpdateSettleProjectDto>();
            foreach (var dto in input)
            {
                var query = currentList.Where(x => x.NameShort == dto.NameShort);
                if (query.Any())
                {
                    continue;
                }

                var anyProjectCount = queryable.Where(x => x.BuildCompanyId == dto.BuildCompanyId && x.NameShort == dto.NameShort).Count();
                if (anyProjectCount == 0)
                {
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
                        var existOrg = orgQueryable.Where(x => x.Pid == dto.BuildCompanyId);
                        if (existOrg.Count() > 0)
                        {
                            var ownerCompany = existOrg.Where(x => x.Name == dto.OwnerCompanyNameShort).FirstOrDefault();
                            if (ownerCompany != null)
                            {
                                dto.OwnerCompanyId = ownerCompany.Id;
                                dto.CascadeId = ownerCompany.CascadeId;
                            }
                            else
                            {
                                dto.OwnerCompanyNameShort += "-";
                            }
                        }
                    }
                }
            }
            var currentListEntity = ObjectMapper.Map<List<CreateUpdateSettleProjectDto>, List<SettleProject>>(currentList);
            await _repository.InsertManyAsync(currentListEntity);
            var currentListReturn = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(currentListEntity);
            return new PagedResultDto<SettleProjectDto>(currentListReturn.Count(), currentListReturn);
        }

        public async Task<PagedResultDto<SettleProjectDto>> PutListAsync(PutListDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            var listDs = new List<SettleProjectDto>();
            var ipas = input.Items;
            var notUpDateColumn = new string[] { "Id", "ConcurrencyStamp", "CreationTime", "CreatorId", "LastModificationTime", "LastModifierId", "DeleterId", "DeletionTime", "IsDeleted", "PkType", "ExtraProperties" };
            foreach (var item in ipas)
            {
                var query = queryable.Where(x => x.Id == item.Id);
                if (query.Any())
                {
                    var list = await query.ToListAsync();
                    var entity = list[0];
                    var type = entity.GetType();
                    foreach (var prop in type.GetProperties())
                    {
                        try
                        {
                            if (Array.IndexOf(notUpDateColumn, prop.Name) >= 0)
                            {
                                continue;
                            }

                            var vp = item.GetType().GetProperty(prop.Name);
                            var vpp = prop.GetValue(entity);
                            var vpv = vp.GetValue(item);
                            if (((vp.PropertyType == typeof(decimal) || vp.PropertyType == typeof(int) || vp.PropertyType == typeof(decimal?) || vp.PropertyType == typeof(int?)) && (vpv is null || vpv is 0))
                            || (vp.PropertyType == typeof(DateTime?) || vp.PropertyType == typeof(DateTime)) && vpv is null)
                            {
                                continue;
                            }
                            prop.SetValue(entity, vpv);
                        }
                        catch (Exception)
                        {
                            continue;
                            // ignored　この列が設定されていない可能性が高い。
                        }
                    }
                    entity.SetConcurrencyStampIfNull(item.ConcurrencyStamp);
                    var infoMessage = JsonSerializer.Serialize(item, new JsonSerializerOptions { WriteIndented = true });

                    await _repository.UpdateAsync(entity);
                    
                    listDs.Add(item);
                }
            }
            return new PagedResultDto<SettleProjectDto>(listDs.Count(), listDs);
        }

        private readonly CommonService.Organizations.IOrganizationRepository _orgRepository;
    }

}
