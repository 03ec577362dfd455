/*
 * Returns one page of work diaries, narrowed by cascade ids, a free-text filter and an optional
 * JSON selection of company, year, department, title level and working status. Staff-side criteria
 * are applied by joining the diary query to the staff query, so the filtering stays inside the
 * query rather than in memory. The staff query also takes the company filter. After sorting,
 * counting and paging, it is queried again for each row to fill in title level, department and
 * working flag on each DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Volo.Abp.ObjectMapping;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<
        SettleStaffWorkDiary,
        SettleStaffWorkDiaryDto,
        Guid,
        GetInputDto,
        CreateUpdateSettleStaffWorkDiaryDto,
        CreateUpdateSettleStaffWorkDiaryDto>,
        ISettleStaffWorkDiaryAppService
    {

        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> GetWorkDiaries(GetInputDto input)
        {
            var queryable = await _repository.GetQueryableAsync();
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);
            queryable = FilterByInputFilter(queryable, input.Filter);

            // 作为过滤条件，构造一个关联查询Staff的Queryable【含Staff.DepartmentId、Staff.TitleLevel、Staff.FlagWorking等过滤条件】
            var staffQueryable = await _settleStaffRepository.GetQueryableAsync();

            // 构造过滤条件：按input中的selectTypesDto，分别执行过滤
            // input中的selectTypesDto：不为空时，分别如下属性不为空时，进行过滤
            // CompanyId Guid，SettleStaffWorkDiary.CompanyId
            // Year int，SettleStaffWorkDiary.Year
            // DepartmentId Guid，SettleStaff.DepartmentId
            // TitleLevel string，SettleStaff.TitleLevel
            // WorkingStatus string，有以下三种可能
            //     在职，SettleStaff.FlagWorking = true
            //     离职，SettleStaff.FlagWorking = false
            //     .IsNullOrEmpty，SettleStaff.FlagWorking = true or false
            if (!string.IsNullOrWhiteSpace(input.SelectTypes))
            {
                // The selection arrives as a JSON string, and malformed JSON makes Deserialize
                // throw a JsonException.
                var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);
                if (!string.IsNullOrWhiteSpace(selectTypesDto.CompanyId))
                {
                    // Guid.Parse throws on a malformed id. This filter also narrows
                    // staffQueryable, so it has to run before the joins below; after that, every
                    // join only matches staff of the same company.
                    var coId = Guid.Parse(selectTypesDto.CompanyId);
                    queryable = queryable.Where(x => x.CompanyId == coId);
                    staffQueryable = staffQueryable.Where(x => x.CompanyId == coId);
                }

                // A Year of 0 means no year filter.
                if (selectTypesDto.Year != 0)
                {
                    queryable = queryable.Where(x => x.Year == selectTypesDto.Year);
                }

                if (!string.IsNullOrWhiteSpace(selectTypesDto.DepartmentId))
                {
                    var depId = Guid.Parse(selectTypesDto.DepartmentId);
                    // 使用join进行优化：当staff过于庞大时，避免大量数据读取到内存
                    var joined = from workDiary in queryable
                                 join staff in staffQueryable on workDiary.StaffId equals staff.Id
                                 where staff.DepartmentId == depId
                                 select workDiary;
                    // Each criterion adds its own join on staff Id. With department and title
                    // level both set, the same staff row must satisfy both conditions.
                    queryable = joined;

                }

                if (!string.IsNullOrWhiteSpace(selectTypesDto.TitleLevel))
                {
                    // 使用join进行优化：当staff过于庞大时，避免大量数据读取到内存
                    var joined = from workDiary in queryable
                                 join staff in staffQueryable on workDiary.StaffId equals staff.Id
                                 where staff.TitleLevel == selectTypesDto.TitleLevel
                                 select workDiary;
                    queryable = joined;
                }

                if (!string.IsNullOrWhiteSpace(selectTypesDto.WorkingStatus))
                {
                    // 直接赋值容易出现编译错误，改为：先默认为false，再根据条件赋值
                    bool flagStatus = false;
                    // Any non-blank value other than 在职 leaves flagStatus false, so it filters the
                    // same way as 离职.
                    if (selectTypesDto.WorkingStatus == "在职")
                    {
                        flagStatus = true;
                    }
                    if (selectTypesDto.WorkingStatus == "离职")
                    {
                        flagStatus = false;
                    }
                    var joined = from workDiary in queryable
                                 join staff in staffQueryable on workDiary.StaffId equals staff.Id
                                 where staff.FlagWorking == flagStatus
                                 select workDiary;
                    queryable = joined;
                }
            }

            // The default order is StaffId descending, with Id breaking ties so that rows don't
            // shift between pages. System.Linq.Dynamic.Core parses this string, so it must name
            // properties of the diary entity.
            if (input.Sorting.IsNullOrWhiteSpace()) input.Sorting = "StaffId DESC, Id";
            queryable = queryable.OrderBy(input.Sorting);

            // The count runs on the filtered query before paging, so it gives the total across all
            // pages. For example, 45 matches with SkipCount 40 and MaxResultCount 10 return a
            // count of 45 and 5 items.
            var count = queryable.Count();
            var items = queryable.Skip(input.SkipCount)
                .Take(input.MaxResultCount)
                .ToList();

            var workDiaryDtos = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(items);

            // 载入职称、部门、在职情况
            foreach (var dto in workDiaryDtos)
            {
                // Runs one query per row of the page, against staffQueryable as filtered by
                // company; a diary whose staff is filtered out or missing keeps these fields empty.
                var staff = staffQueryable.FirstOrDefault(x => x.Id == dto.StaffId);
                // A diary whose staff row is missing or was filtered out by company is skipped, so
                // its TitleLevel, Department and FlagWorking stay at their mapped values.
                if (staff == null) continue;
                dto.TitleLevel = staff.TitleLevel;
                dto.Department = staff.Department;
                dto.FlagWorking = staff.FlagWorking;
            }

            return new PagedResultDto<SettleStaffWorkDiaryDto>(count, workDiaryDtos);
        }
    }
}
