/*
 * Restricts reads and bulk deletes of work diary records to the scope produced by
 * _commonAppService.FilterByCascadeIds with flagCascadeId. GetAsync checks that the requested id
 * survives the filter before using the inherited CRUD read. DeleteAtAsync applies the same filter
 * to the requested ids and deletes only the records that pass it.
 */
using Sylavex.ClassLibrary;
using Sylavex.CommonService.EntityFrameworkCore;
using Sylavex.ProjectManagement.Permissions;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Microsoft.AspNetCore.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary, SettleStaffWorkDiaryDto, Guid, GetInputDto, CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>,
        ISettleStaffWorkDiaryAppService
    {
        /// <summary>
        /// 默认
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<SettleStaffWorkDiaryDto> GetAsync(Guid id)
        {
            var queryable = await _repository.GetQueryableAsync();
            queryable = queryable.Where(x => x.Id == id);
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);
            // An id that does not exist and one outside the cascade scope both end here, giving
            // null instead of an error.
            if (queryable.Count() == 0)
                return null;

            // The record is loaded again through base.GetAsync only after the scope check has passed.
            var diaryDto = await base.GetAsync(id);
            return diaryDto;
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<bool> DeleteAtAsync(List<SettleStaffWorkDiaryDto> input)
        {
            // Duplicate ids are harmless because the query only tests membership with Contains.
            var ids = input.Select(x => x.Id).ToList();
            var queryable = await _repository.GetQueryableAsync();
            queryable = queryable.Where(x => ids.Contains(x.Id));
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);
            List<SettleStaffWorkDiary> settleStaffWorkDiaries = queryable.ToList();

            // Requested ids that were missing or filtered out are skipped without notice; for
            // example, asking for three ids when one is out of scope deletes two.
            await _repository.DeleteManyAsync(settleStaffWorkDiaries);
            // True is returned even when no record matched.
            return true;
        }
    }
}
