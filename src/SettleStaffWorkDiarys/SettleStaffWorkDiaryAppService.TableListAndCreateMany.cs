/*
 * Adds two operations to the work diary service: a list call that reshapes each page into
 * table-row DTOs, and a bulk create that maps incoming DTOs to entities, inserts them in one
 * repository call and returns them mapped back.
 */
using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{

    [Authorize($"ProjectManagement.{nameof(SettleStaffWorkDiary)}")]
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary,
        SettleStaffWorkDiaryDto, Guid, GetInputDto,
        CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>, ISettleStaffWorkDiaryAppService
    {
        public async virtual Task<PagedResultDto<SettleStaffWorkDiaryTableDto>> GetTableListAsync(GetInputDto input)
        {
            // Reuses the base list logic, so filtering and paging match the plain list; only the
            // items are remapped, and TotalCount is kept.
            var result = await base.GetListAsync(input);

            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiaryDto>, List<SettleStaffWorkDiaryTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleStaffWorkDiaryTableDto>(result.TotalCount, itemDtos);
        }


        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> CreateManyAsync(List<CreateUpdateSettleStaffWorkDiaryDto> input)
        {
            var entities = ObjectMapper.Map<List<CreateUpdateSettleStaffWorkDiaryDto>, List<SettleStaffWorkDiary>>(input);
            await _repository.InsertManyAsync(entities);

            // Maps the inserted entities rather than the input, so the result reflects entity
            // state after the insert.
            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(entities);

            // TotalCount is just the item count; empty input gives zero.
            return new PagedResultDto<SettleStaffWorkDiaryDto>(itemDtos.Count(), itemDtos);
        }
    }
}
