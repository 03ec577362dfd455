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
            string[] Props = input.Props;
            var Dtos = input.Dtos;
            List<SettleAssignmentStaff> update = new List<SettleAssignmentStaff>();
            var queryable = await _repository.GetQueryableAsync();

            // Restricts lookups to records the user may see; an id outside this filter is skipped
            // without error.
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);

            // An empty Dtos has no project, which counts as not settled.
            var ProjectSettleState = await _commonAppService.GetProjectSettleStatus(Dtos.FirstOrDefault()?.ProjectId);
            if (ProjectSettleState)
            {
                return null;
            }

            // With Props, only the named fields are copied; without it, the whole DTO is mapped
            // onto the entity.
            if (Props != null)
            {
                var entityType = typeof(SettleAssignmentStaff);
                var dtoType = typeof(SettleAssignmentStaffDto);                
                foreach (var item in Dtos)
                { 
                    var obj = queryable.FirstOrDefault(x => x.Id == item.Id);
                    // Skips the record when its current project is settled, or when it is being
                    // moved to a different project that is settled.
                    if (obj != null
                        && !await _commonAppService.GetProjectSettleStatus(obj.ProjectId)
                        && (Equals(item.ProjectId, obj.ProjectId) || !await _commonAppService.GetProjectSettleStatus(item.ProjectId)))
                    {                        
                        update.Add(obj);

                      
                        foreach (var prop in Props)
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
                                entityProperty.SetValue(obj, value);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var dto in Dtos)
                {
                    var obj = queryable.FirstOrDefault(x => x.Id == dto.Id);
                    if (obj != null
                        && !await _commonAppService.GetProjectSettleStatus(obj.ProjectId)
                        && (Equals(dto.ProjectId, obj.ProjectId) || !await _commonAppService.GetProjectSettleStatus(dto.ProjectId)))
                    {
                        ObjectMapper.Map(dto, obj);
                        update.Add(obj);
                    }
                }
            }


            // Saves all collected records in one call; an empty list makes no change.
            await _repository.UpdateManyAsync(update);
            var items = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(update);


            PagedResultDto<SettleAssignmentStaffDto> result = new PagedResultDto<SettleAssignmentStaffDto>(
            items.Count(), items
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
            var ProjectSettleState = await _commonAppService.GetProjectSettleStatus(current.ProjectId) || await _commonAppService.GetProjectSettleStatus(input.ProjectId);
            if (ProjectSettleState)
            {
                return null;
            }
          var dto=        await base.UpdateAsync(id, input);

            return dto;
        }

    }
}
