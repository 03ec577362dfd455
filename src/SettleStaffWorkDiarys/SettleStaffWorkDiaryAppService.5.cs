using AutoMapper.Internal.Mappers;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Sylavex.Utils;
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
        /// <summary>
        /// This hides the base GetListAsync with `new`, so a caller holding the base type still
        /// gets the plain DTO list.
        /// </summary>
        public new async Task<PagedResultDto<SettleStaffWorkDiarySelectDto>> GetListAsync(GetInputDto input)
        {
            var result = await base.GetListAsync(input);
            var dto = ObjectMapper.Map<List<SettleStaffWorkDiaryDto>, List<SettleStaffWorkDiarySelectDto>>(result.Items.ToList());
            // TotalCount comes from the base query, so it counts all matching entries, not just
            // this page.
            return new PagedResultDto<SettleStaffWorkDiarySelectDto>(result.TotalCount, dto);
        }
        public async virtual Task<PagedResultDto<SettleStaffWorkDiaryTableDto>> GetTableListAsync(GetInputDto input)
        {
            var result = await base.GetListAsync(input);

            var dto = ObjectMapper.Map<List<SettleStaffWorkDiaryDto>, List<SettleStaffWorkDiaryTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleStaffWorkDiaryTableDto>(result.TotalCount, dto);
        }


        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> CreateManyAsync(List<CreateUpdateSettleStaffWorkDiaryDto> input)
        {
            var entitys = ObjectMapper.Map<List<CreateUpdateSettleStaffWorkDiaryDto>, List<SettleStaffWorkDiary>>(input);
            await _repository.InsertManyAsync(entitys);

            var dto = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(entitys);

            // The count is just the number of entries inserted in this call; no paging applies.
            return new PagedResultDto<SettleStaffWorkDiaryDto>(dto.Count(), dto);
        }
        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> PutListAsync(PutListDto input)
        {
            var dtolist = input.dtolist;
            var updateName = input.updateName;
            var eqName = input.eqName;
            var result = new List<SettleStaffWorkDiaryDto>();

            var query = await _repository.GetQueryableAsync();
            // Every item in dtolist is matched only among entries whose ProblemsDiscovered appears
            // in updateName, so this filter narrows all the lookups below.
            query = query.Where(b => updateName.Contains(b.ProblemsDiscovered));

            foreach (var item in dtolist) {

                // Each item picks its entry with the filter built from the item and eqName; only
                // the first match is updated, even if several entries match.
                var entity = query.Where(DynamicLinqLambda.CreateWhereLambda<SettleStaffWorkDiary>(item, eqName)).FirstOrDefault();

                // Fields from item are copied onto the loaded entity before it is saved.
                ObjectMapper.Map(item, entity);


                await _repository.UpdateAsync(entity);
                var dto = ObjectMapper.Map<SettleStaffWorkDiary, SettleStaffWorkDiaryDto>(entity);
                result.Add(dto);

            }
            return new PagedResultDto<SettleStaffWorkDiaryDto>(result.Count(), result);
        }
    }
}
