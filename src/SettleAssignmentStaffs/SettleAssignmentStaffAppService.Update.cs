using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Sylavex.CommonService;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ClassLibrary;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using System.Linq.Dynamic.Core;


namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    public partial class SettleAssignmentStaffAppService : Volo.Abp.Application.Services.CrudAppService<SettleAssignmentStaff, SettleAssignmentStaffDto, Guid, GetInputDto, CreateUpdateSettleAssignmentStaffDto, CreateUpdateSettleAssignmentStaffDto>, ISettleAssignmentStaffAppService
    {

        /// <summary>
        /// Updates several assignments in one call; returns null when the settlement of the first
        /// DTO's project is closed, otherwise only the records actually changed.
        /// </summary>
        public async Task<PagedResultDto<SettleAssignmentStaffDto>> UpdateRangeAsync(PutListDto input)
        {
            string[] props = input.Props;
            var dtos = input.Dtos;
            List<SettleAssignmentStaff> changeList = new List<SettleAssignmentStaff>();
            var queryable = await _repository.GetQueryableAsync();

            // Restricts lookups to records the user may see; an id outside this filter is skipped
            // without error.
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);

            // An empty Dtos has no project, which counts as not settled.
            var flagSettle = await _commonAppService.GetProjectSettleStatus(dtos.FirstOrDefault()?.ProjectId);
            if (flagSettle)
            {
                return null;
            }

            // With Props, only the named fields are copied; without it, the whole DTO is mapped
            // onto the entity.
            if (props != null)
            {
                var entityType = typeof(SettleAssignmentStaff);
                var dtoType = typeof(SettleAssignmentStaffDto);                
                foreach (var item in dtos)
                { 
                    var entity = queryable.FirstOrDefault(x => x.Id == item.Id);
                    // Skips the record when its current project is settled, or when it is being
                    // moved to a different project that is settled.
                    if (entity != null
                        && !await _commonAppService.GetProjectSettleStatus(entity.ProjectId)
                        && (Equals(item.ProjectId, entity.ProjectId) || !await _commonAppService.GetProjectSettleStatus(item.ProjectId)))
                    {                        
                        changeList.Add(entity);

                      
                        foreach (var prop in props)
                        {
                            var entityProperty = entityType.GetProperty(prop);
                            var dtoProperty = dtoType.GetProperty(prop);

                            // Copies a name only if it exists on both types and the entity has a
                            // public setter; unknown names are ignored.
                            if (entityProperty != null && dtoProperty != null
                                && entityProperty.SetMethod != null && entityProperty.SetMethod.IsPublic)
                            {
                              
                                var value = dtoProperty.GetValue(item);
                              
                                // Throws if the DTO property's type cannot be assigned to the
                                // entity property's type.
                                entityProperty.SetValue(entity, value);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var dto in dtos)
                {
                    var entity = queryable.FirstOrDefault(x => x.Id == dto.Id);
                    if (entity != null
                        && !await _commonAppService.GetProjectSettleStatus(entity.ProjectId)
                        && (Equals(dto.ProjectId, entity.ProjectId) || !await _commonAppService.GetProjectSettleStatus(dto.ProjectId)))
                    {
                        ObjectMapper.Map(dto, entity);
                        changeList.Add(entity);
                    }
                }
            }


            // Saves all collected records in one call; an empty list makes no change.
            await _repository.UpdateManyAsync(changeList);
            var itemDtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(changeList);


            PagedResultDto<SettleAssignmentStaffDto> result = new PagedResultDto<SettleAssignmentStaffDto>(
            itemDtos.Count(), itemDtos
            );
            return result;
        }
    
    
        /// <summary>
        /// Updates one assignment, returning null instead of throwing when the record is not
        /// visible or its project is settled.
        /// </summary>
        public override async Task<SettleAssignmentStaffDto> UpdateAsync(Guid id, CreateUpdateSettleAssignmentStaffDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            queryable = queryable.Where(x => x.Id == id);            
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);

            if (queryable.Count() == 0)
            {
                return null;
            }
            var current = queryable.FirstOrDefault(x => x.Id == id);

            // Checks the stored project, then the project the record moves to.
            var flagSettle = await _commonAppService.GetProjectSettleStatus(current.ProjectId) || await _commonAppService.GetProjectSettleStatus(input.ProjectId);
            if (flagSettle)
            {
                return null;
            }
            var dto = await base.UpdateAsync(id, input);

            return dto;
        }

    }
}
