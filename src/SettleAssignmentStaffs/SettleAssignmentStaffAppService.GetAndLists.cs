/*
 * Serves single-record and paged-list reads of settle assignment staff records. Each read starts
 * from the repository query and narrows it through `_commonAppService.FilterByCascadeIds` with
 * `flagCascadeId`. `GetListAsync` adds the keyword filter, optional project and assignment
 * filters, sorting and paging. The select and table list methods reuse it and only remap its page
 * into their own DTO shapes.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using System.Collections.Generic;
using System.Linq;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using System.Linq.Dynamic.Core;
using System.Text.Json;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    /// <summary>
    /// 结算分配工作人
    /// </summary>
    [Authorize("ProjectManagement.SettleAssignmentStaff")]
    public partial class SettleAssignmentStaffAppService : CrudAppService<SettleAssignmentStaff, SettleAssignmentStaffDto, Guid, GetInputDto, CreateUpdateSettleAssignmentStaffDto, CreateUpdateSettleAssignmentStaffDto>, ISettleAssignmentStaffAppService
    {
        #region 默认增删改查接口

        /// <summary>
        /// 根据Id查询结算分配工作人
        /// </summary>
        public override async Task<SettleAssignmentStaffDto> GetAsync(Guid id)
        {
            var queryable = await _repository.GetQueryableAsync();
            queryable = queryable.Where(x => x.Id == id);
            // The id match is narrowed by the cascade filter first, so a record outside that scope
            // counts as absent.
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);

            var count = queryable.Count();
            // Returns null rather than throwing when nothing passes the filters; otherwise
            // `base.GetAsync` loads the entity again by id.
            if (count == 0) return null;

            return await base.GetAsync(id);
        }

        /// <summary>
        /// 查询结算分配工作人分页列表
        /// </summary>
        public override async Task<PagedResultDto<SettleAssignmentStaffDto>> GetListAsync(GetInputDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);

            //过滤值是否正确判断
            queryable = FilterByInputFilter(queryable, input.Filter);

            //过滤值是否正确判断
            if (!string.IsNullOrWhiteSpace(input.SelectTypes))
            {
                // `SelectTypes` is JSON text; `ProjectId` and `AssignmentId` each add an equality
                // filter only when set, and both can apply together.
                var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);

                if (selectTypesDto.ProjectId.HasValue)
                    queryable = queryable.Where(x => x.ProjectId == selectTypesDto.ProjectId);
                if (selectTypesDto.AssignmentId.HasValue)
                    queryable = queryable.Where(x => x.AssignmentId == selectTypesDto.AssignmentId);
            }

            // The default is written back into `input`, so callers see `StaffId DESC` afterwards.
            if (input.Sorting.IsNullOrWhiteSpace())
                input.Sorting = $"{nameof(SettleAssignmentStaff.StaffId)} DESC";

            // The sort string is parsed at run time by Dynamic LINQ, so its names must match
            // entity properties.
            queryable = queryable.OrderBy(input.Sorting);
            // Counted after filtering but before paging: with 45 matches, `SkipCount` 20 and
            // `MaxResultCount` 10, items 21–30 return with a total of 45.
            var totalCount = queryable.Count();
            var items = queryable.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();


            var dtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(items);
            return new PagedResultDto<SettleAssignmentStaffDto>(totalCount, dtos);
        }

        /// <summary>
        /// 查询控件下拉功能列表
        /// </summary>
        public async Task<PagedResultDto<SettleAssignmentStaffSelectDto>> GetSelectListAsync(GetInputDto input)
        {
            // Reuses the full list logic, so filters, sorting and paging match `GetListAsync`
            // exactly.
            var result = await GetListAsync(input);

            var itemDtos = ObjectMapper.Map<List<SettleAssignmentStaffDto>, List<SettleAssignmentStaffSelectDto>>(result.Items.ToList());
            return new PagedResultDto<SettleAssignmentStaffSelectDto>(result.TotalCount, itemDtos);
        }

        /// <summary>
        /// 查询表格功能列表
        /// </summary>
        public async Task<PagedResultDto<SettleAssignmentStaffTableDto>> GetTableListAsync(GetInputDto input)
        {
            // Same reuse as the select list, remapped to table DTOs with the total kept.
            var result = await GetListAsync(input);

            var itemDtos = ObjectMapper.Map<List<SettleAssignmentStaffDto>, List<SettleAssignmentStaffTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleAssignmentStaffTableDto>(result.TotalCount, itemDtos);
        }
        #endregion
    }
}
