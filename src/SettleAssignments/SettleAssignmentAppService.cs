/*
 * Exposes create, read, update, delete, list and recalculation operations for settle assignments,
 * with each row-level operation first narrowing the repository query through
 * CommonAppService.FilterByCascadeIds and acting only if the row survives that filter. Creates and
 * deletes also consult GetProjectSettleStatus and quietly do nothing when it reports true. List
 * variants all run through GetListAsync, which filters, sorts and pages, and then remap its page
 * into other dto shapes. Refresh rebuilds an assignment's per-title-level staff counts, day totals
 * and amount from its assignment-staff rows, the staff records and the project's prices, and the
 * bulk refresh methods call it once per assignment.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.CommonService;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.ProjectManagement.Commons;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;

namespace Sylavex.ProjectManagement.SettleAssignments
{
    /// <summary>
    /// The class-level policy applies to every endpoint; methods with their own Authorize attribute
    /// need that policy as well.
    /// </summary>
    [Authorize("ProjectManagement.SettleAssignment")]
    public class SettleAssignmentAppService :
        CrudAppService<
            SettleAssignment,
            SettleAssignmentDto,
            Guid,
            GetInputDto,
            CreateUpdateSettleAssignmentDto,
            CreateUpdateSettleAssignmentDto>, ISettleAssignmentAppService
    {
        /// <summary>
        /// These overrides supply the policy names the CrudAppService base methods check before
        /// running get, list, create, update and delete.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "ProjectManagement.SettleAssignment";
        protected override string GetListPolicyName { get; set; } = "ProjectManagement.SettleAssignment";
        protected override string CreatePolicyName { get; set; } = "ProjectManagement.SettleAssignment.Create";
        protected override string UpdatePolicyName { get; set; } = "ProjectManagement.SettleAssignment.Update";
        protected override string DeletePolicyName { get; set; } = "ProjectManagement.SettleAssignment.Delete";
        private readonly ISettleAssignmentRepository _repository;
        private ICurrentUser _currentUser;
        private readonly IRepository<Organization, Guid> _orgRepository;

        private readonly IRepository<UserOrganization> _userOrgsRepository;
        private readonly IRepository<SettleAssignmentStaff> _settleAssignmentStaffsRepository;
        private readonly IRepository<SettleStaff> _settleStaffRepository;
        private IRepository<SettleProject> _settleProjectRepository;
        private CommonAppService _commonAppService;

        /// <summary>
        /// Passed unchanged to every FilterByCascadeIds call in this class; nothing here ever
        /// changes it.
        /// </summary>
        private bool flagCascadeId = true;
        
        /// <summary>
        /// The same repository is handed to the base class, so the inherited CRUD methods and the
        /// custom queries read the same store.
        /// </summary>
        public SettleAssignmentAppService(
            ICurrentUser currentUser,
            IRepository<Organization, Guid> orgRepository,
            CommonAppService commonAppService,
            IRepository<UserOrganization> userOrgsRepository,
            IRepository<SettleAssignmentStaff> settleAssignmentStaffsRepository,
            IRepository<SettleStaff> settleStaffRepository,
            IRepository<SettleProject> settleProjectRepository,
            ISettleAssignmentRepository repository)
            : base(repository)
        {
            _repository = repository;
            _currentUser = currentUser;
            _commonAppService = commonAppService;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;
            _settleAssignmentStaffsRepository = settleAssignmentStaffsRepository;
            _settleStaffRepository = settleStaffRepository;
            _settleProjectRepository = settleProjectRepository;
        }

        public override async Task<SettleAssignmentDto> GetAsync(Guid id)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            query = query.Where(x => x.Id == id);
            
            // The id filter is applied first, so the cascade filter only has to decide whether
            // this one row is visible.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            
            // A row that is missing or hidden by the cascade filter gives null instead of an
            // error, and base.GetAsync is never reached.
            if (query.Count() == 0) return null;
            
            return await base.GetAsync(id).ConfigureAwait(false);
        }

        [Authorize("ProjectManagement.SettleAssignment.Create")]
        public override async Task<SettleAssignmentDto> CreateAsync(CreateUpdateSettleAssignmentDto input)
        {
            // CascadeId and the project short name are copied from the project only when the
            // caller left CascadeId empty and gave a ProjectId; a ProjectId that matches no
            // project leaves both fields as sent.
            if(string.IsNullOrEmpty(input.CascadeId) && input.ProjectId.HasValue)
            {
                var selectProject = (await _settleProjectRepository.GetListAsync(x => x.Id == input.ProjectId)
                    .ConfigureAwait(false)).FirstOrDefault();
                if (selectProject != null)
                {
                    input.CascadeId = selectProject.CascadeId;
                    input.ProjectNameShort = selectProject.NameShort;
                }
            }
            // When the project counts as settled the method returns null and nothing is inserted.
            var flagSettle = await _commonAppService.GetProjectSettleStatus(input.ProjectId).ConfigureAwait(false);
            if (flagSettle) return null;
            var result = await base.CreateAsync(input).ConfigureAwait(false);
            return result;
        }
        
        [Authorize("ProjectManagement.SettleAssignment.Update")]
        public override async Task<SettleAssignmentDto> UpdateAsync(Guid id, CreateUpdateSettleAssignmentDto input)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            var item = query.Where(x => x.Id == id);
            
            item = await _commonAppService.FilterByCascadeIds(item, flagCascadeId).ConfigureAwait(false);
            
            // Same visibility check as GetAsync: an id outside the caller's cascade scope returns
            // null and the base update is skipped.
            if(item.Count() == 0)return null;
            
            var result = await base.UpdateAsync(id, input).ConfigureAwait(false);
            
            return result;
        }

        [Authorize("ProjectManagement.SettleAssignment.Delete")]
        public override async Task DeleteAsync(Guid id)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            var item = query.Where(x => x.Id == id);
            
            item = await _commonAppService.FilterByCascadeIds(item, flagCascadeId).ConfigureAwait(false);
            
            if (item.Count() == 0) return;
            
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false);
            
            var staffs = assignmentStaffQuery.Where(x => x.AssignmentId == id);
            
            // An assignment that still has any assignment-staff rows is not deleted, and the call
            // returns without an error; DeleteDelSubordinates removes those rows first.
            if (staffs.Count() > 0) return;
            
            // item has already been shown to hold a row, so FirstOrDefault here yields that
            // assignment's ProjectId for the settled check.
            var flagSettle = await _commonAppService.GetProjectSettleStatus(item.FirstOrDefault().ProjectId).ConfigureAwait(false);
            
            if (flagSettle) return;
            
            await base.DeleteAsync(id).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the assignment's staff rows and, when flagDelSelf is true, the assignment
        /// itself. The settled check runs before anything is removed, so a settled project keeps
        /// all of its rows.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Delete")]
        public async Task DeleteDelSubordinates(Guid id, bool flagDelSelf = false)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            var assignment = query.FirstOrDefault(x => x.Id == id);
            
            var flagSettle = await _commonAppService.GetProjectSettleStatus(assignment.ProjectId).ConfigureAwait(false);
            
            if (flagSettle) return;
            
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false);

            // Only staff rows that pass the cascade filter are deleted. If any filtered-out rows
            // remain, the later DeleteAsync finds them and leaves the assignment in place.
            assignmentStaffQuery = await _commonAppService.FilterByCascadeIds(assignmentStaffQuery, flagCascadeId).ConfigureAwait(false);
            
            var items = assignmentStaffQuery.Where(x => x.AssignmentId == id);
            
            if (items.Count() > 0) await _settleAssignmentStaffsRepository.DeleteManyAsync(items).ConfigureAwait(false);
            
            // DeleteAsync repeats the cascade, staff-row and settled checks, so a true flagDelSelf
            // does not force the deletion.
            if(flagDelSelf) await DeleteAsync(id).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps the dtos to entities only to collect their ids, then bulk-deletes the matching rows
        /// that pass the cascade filter; ids outside the filter are skipped and true is returned
        /// regardless.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Delete")]
        private async Task<bool> DeleteList([FromBody] List<SettleAssignmentDto> input)
        {
            var items = ObjectMapper.Map<List<SettleAssignmentDto>, List<SettleAssignment>>(input);
            
            var ids = items.Select(x => x.Id).ToList();
            var query = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => ids.Contains(x.Id));
            
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);

            await _repository.DeleteManyAsync(query).ConfigureAwait(false);
            
            return true;
        }
        
        /// <summary>
        /// 获取分页列表
        /// </summary>
        /// <param name="input">请求参数</param>
        /// <returns>分页数据</returns>
        public override async Task<PagedResultDto<SettleAssignmentDto>> GetListAsync(GetInputDto input)
        {
            // The cascade filter runs before the text filter and the project filter, so TotalCount
            // counts only rows the caller is allowed to see.
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            
            query = FilterByInputFilter(query, input.Filter);
            
            if (!string.IsNullOrWhiteSpace(input.SelectTypes)) {
                // System.Text.Json matches property names case-sensitively by default, so the JSON
                // must spell the key exactly as ProjectId for the project filter to apply.
                var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);
                
                if (selectTypesDto.ProjectId != null) query = query.Where(x => x.ProjectId == selectTypesDto.ProjectId);
            }
            
            // An empty Sorting falls back to descending Number. The string is parsed by
            // System.Linq.Dynamic.Core, so it must name SettleAssignment properties.
            if (input.Sorting.IsNullOrWhiteSpace()) input.Sorting = "Number DESC";
            
            query = query.OrderBy(input.Sorting);
            
            // The count is taken before Skip and Take. For example, 25 matching rows with
            // SkipCount 10 and MaxResultCount 10 return rows 11 to 20 with TotalCount 25.
            var totalCount = query.Count();
            
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            
            var itemDtos = ObjectMapper.Map<List<SettleAssignment>, List<SettleAssignmentDto>>(items);
            
            return new PagedResultDto<SettleAssignmentDto>(totalCount, itemDtos);
        }

        /// <summary>
        /// Reuses GetListAsync for all filtering and paging and only changes the item shape,
        /// keeping the original TotalCount.
        /// </summary>
        public async Task<PagedResultDto<SettleAssignmentSelectDto>> GetListSelectAsync(GetInputDto input)
        {
            var result = await GetListAsync(input).ConfigureAwait(false);

            var itemDtos = ObjectMapper.Map<List<SettleAssignmentDto>, List<SettleAssignmentSelectDto>>(result.Items.ToList());
            
            return new PagedResultDto<SettleAssignmentSelectDto>(result.TotalCount, itemDtos);
        }

        /// <summary>
        /// Target type for the JSON in GetInputDto.SelectTypes; only ProjectId is read from it.
        /// </summary>
        private class SelectTypesDto
        {
            public Guid? ProjectId { get; set; }
        }

        /// <summary>
        /// Same as GetListSelectAsync, but mapped to the table dto shape.
        /// </summary>
        public async Task<PagedResultDto<SettleAssignmentTableDto>> GetListTableAsync(GetInputDto input)
        {
            var result = await GetListAsync(input).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleAssignmentDto>, List<SettleAssignmentTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleAssignmentTableDto>(result.TotalCount, itemDtos);
        }
        
        //筛选器
        private static IQueryable<SettleAssignment> FilterByInputFilter(IQueryable<SettleAssignment> query,
            string inputFilter) {
            // A blank filter leaves the query untouched, so no text filtering happens.
            if (string.IsNullOrWhiteSpace(inputFilter)) return query;
            string[] args = {
                "ProjectId",
                "Number",
                "Name"
            };
            // Builds one predicate from the filter text over ProjectId, Number and Name and
            // applies it with Where.
            var expression = LambdaExpressionBuilder.GetCommonFilterExpression<SettleAssignment>(args, inputFilter);
            query = query.Where(expression);
            return query;
        }


        /// <summary>
        /// Loads every assignment id without the cascade filter and calls Refresh for each. Refresh
        /// applies its own filter, so out-of-scope rows come back null and are skipped. The method
        /// always returns true.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Update")]
        public async Task<bool> RefreshAllAsync()
        {
            var queryAssignment = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var assignmentList = queryAssignment.ToList();

            bool flagUpdate = true;
            
            if (flagUpdate) {
                foreach (var item in assignmentList)
                {
                    await Refresh(item.Id).ConfigureAwait(false);
                }
            }

            return true;
        }

        /// <summary>
        /// Recomputes the tallies on the loaded entity in place and returns the mapped dto, or null
        /// when the id is missing or filtered out.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Update")]
        public async Task<SettleAssignmentDto> Refresh(Guid id)
        {
            //获取需要统计的修改项目
            var queryAssignment = await _repository.GetQueryableAsync().ConfigureAwait(false);
            queryAssignment = await _commonAppService.FilterByCascadeIds(queryAssignment, flagCascadeId).ConfigureAwait(false);
            var item = queryAssignment.Where(x => x.Id == id).FirstOrDefault();
            if (item == null) return null;
            
            //获取项目的所有分配技术员
            var queryAssignmentStaff = await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false);
            var staffAssignList = queryAssignmentStaff.Where(x => x.AssignmentId == id).ToList();
            
            //获取技术员
            var queryStaff = await _settleStaffRepository.GetQueryableAsync().ConfigureAwait(false);

            // The project supplies the short name and the per-level prices; when it is missing,
            // the short name becomes null and the amount becomes 0.
            var project = (await _settleProjectRepository.GetQueryableAsync()
                    .ConfigureAwait(false))
                .FirstOrDefault(x => x.Id == item.ProjectId);
           
            item.ProjectNameShort = project?.NameShort;
            
            // All totals are reset to zero before counting, so repeated refreshes rebuild them
            // rather than adding to old values.
            item.ProfessorSumDay = 0;
            item.SeniorSumDay = 0;
            item.MiddleSumDay = 0;
            item.JuniorSumDay = 0;
            item.OtherSumDay = 0;
            
            item.ProfessorSum = 0;
            item.SeniorSum = 0;
            item.MiddleSum = 0;
            item.JuniorSum = 0;
            item.OtherSum = 0;

            // Grouping by StaffId means each distinct staff member adds exactly 1 to a level
            // count, however many assignment rows they have.
            var staffGroup = staffAssignList.GroupBy(x => x.StaffId);

            foreach (var group in staffGroup) {
                //获取技术员
                var staff = queryStaff.FirstOrDefault(x => x.Id == group.Key);

                var logsum = 0;

                // Rows are nested by year and then by month, and each month's rows are combined
                // into a single value before counting. Two rows for the same staff in March and
                // one in April therefore contribute two monthly counts, not three.
                var staffYearGroup = group.GroupBy( x => x.Year);
                foreach (var staffYear in staffYearGroup) {
                    var staffMonthGroup = staffYear.GroupBy(x => x.Month);
                    foreach (var staffMonth in staffMonthGroup) {
                        var logAssignment = 0;
                        foreach (var assignmentStaff in staffMonth) {
                            // The fold starts from 0 and merges each row's LogAssignment through
                            // BitLogicOr.
                            logAssignment = SylavexClassLibrary.BitLogicOr(logAssignment, assignmentStaff.LogAssignment);
                        }
                        // The number of elements Bit1Get returns for the merged month value is
                        // added to the staff member's running day total.
                        logsum += SylavexClassLibrary.Bit1Get(logAssignment).Count();
                    }
                }

                // The title level picks which count and day total receive this staff member. A
                // missing staff record gives a null level and, like any unlisted level, lands in
                // the Other totals.
                switch (staff?.TitleLevel) {
                    case "教高":
                        item.ProfessorSum++;
                        item.ProfessorSumDay += logsum;
                        break;
                    case "高级":
                        item.SeniorSum++;
                        item.SeniorSumDay += logsum;
                        break;
                    case "中级":
                        item.MiddleSum++;
                        item.MiddleSumDay += logsum;
                        break;
                    case "助理":
                        item.JuniorSum++;
                        item.JuniorSumDay += logsum;
                        break;
                    default:
                        item.OtherSum++;
                        item.OtherSumDay += logsum;
                        break;
                }
            }

            // Each level's day total is multiplied by that level's project price, and the sum is
            // divided by 10000. For example, 3 professor days at 2000 and 5 senior days at 1000
            // give 11000 before the division.
            item.SettlementAmoun = project == null ? 0 : (project.PriceProfessorSum * item.ProfessorSumDay +
                                                      project.PriceSeniorSum * item.SeniorSumDay +
                                                      project.PriceMiddleSum * item.MiddleSumDay +
                                                      project.PriceJuniorSum * item.JuniorSumDay +
                                                      project.PriceOtherSum * item.OtherSumDay) / 10000;
            
            return ObjectMapper.Map<SettleAssignment, SettleAssignmentDto>(item);
        }

        /// <summary>
        /// Runs Refresh for every assignment with the given ProjectId and always returns true.
        /// Assignments hidden by the cascade filter are skipped inside Refresh.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Update")]
        public async Task<bool> RefreshByProjectId(Guid id)
        {
            //获取需要统计的修改项目
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.ProjectId == id);
            // Each Refresh result is discarded; only the side effects on the entities matter here.
            foreach (var item in query) await Refresh(item.Id).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Bulk version of CreateAsync: dtos for projects that count as settled are dropped without
        /// an error, and the rest are inserted in one call.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Create")]
        public async Task<PagedResultDto<SettleAssignmentDto>> PostList(List<CreateUpdateSettleAssignmentDto> input)
        {
            // 与单个新增相同：已结算项目不新增，级联ID和项目简称取自项目
            foreach (var dto in input.ToList())
            {
                // Enumerating the ToList copy is what allows input.Remove inside the loop;
                // removing from a List while enumerating it directly throws
                // InvalidOperationException.
                if (await _commonAppService.GetProjectSettleStatus(dto.ProjectId).ConfigureAwait(false))
                {
                    input.Remove(dto);
                    continue;
                }
                // Unlike CreateAsync, the project lookup runs even when ProjectId is null.
                // Defaults are copied only when CascadeId is empty and the lookup found a project.
                var project = await _settleProjectRepository.FirstOrDefaultAsync(x => x.Id == dto.ProjectId).ConfigureAwait(false);
                if (string.IsNullOrEmpty(dto.CascadeId) && project != null)
                {
                    dto.CascadeId = project.CascadeId;
                    dto.ProjectNameShort = project.NameShort;
                }
            }
            // Only the dtos that survived the settled check are mapped and inserted.
            var items = ObjectMapper.Map<List<CreateUpdateSettleAssignmentDto>, List<SettleAssignment>>(input);
            
            await _repository.InsertManyAsync(items).ConfigureAwait(false);
            
            var itemDtos = ObjectMapper.Map<List<SettleAssignment>, List<SettleAssignmentDto>>(items);
            
            // The returned TotalCount is the number of inserted rows, which can be lower than the
            // number of dtos sent.
            return new PagedResultDto<SettleAssignmentDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// Props lists the property names to copy, and a null Props means a full mapping. FlagGuid
        /// chooses whether rows are matched by Id (true) or by Number (false).
        /// </summary>
        public class PutListDto
        {
            public List<SettleAssignmentDto> Dtos { get; set; } = null;
            public string[] Props { get; set; } = null;
            public bool FlagGuid { get; set; } = true;
        }

        /// <summary>
        /// Updates only rows that pass the cascade filter; dtos with no visible match are ignored
        /// rather than reported.
        /// </summary>
        [Authorize("ProjectManagement.SettleAssignment.Update")]
        public async Task<PagedResultDto<SettleAssignmentDto>> PutList(PutListDto input)
        {
            var changeProps = input.Props;
            
            var dtos = input.Dtos;
            
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);

            var changeList = new List<SettleAssignment>();

            if (changeProps != null) {
                var type = typeof(SettleAssignment);
                var dtotype = typeof(SettleAssignmentDto);
                var inputtype = typeof(CreateUpdateSettleAssignmentDto);

                foreach (var item in dtos) {
                    // Matching by Number returns the first visible row with that number, so
                    // duplicate numbers update only one row. A row matched by several dtos is
                    // added to changeList once per dto.
                    var select = input.FlagGuid ? query.FirstOrDefault(x => x.Id == item.Id) : query.FirstOrDefault(x => x.Number == item.Number);
                   
                    if (select != null) {
                        changeList.Add(select);
                        
                        foreach (var prop in changeProps)
                        {
                            var propinfo = type.GetProperty(prop);
                            var dtopropinfo = dtotype.GetProperty(prop);
                            var inputpropinfo = inputtype.GetProperty(prop);
                        
                            // A named property is copied only when it exists on the entity, on
                            // SettleAssignmentDto and on CreateUpdateSettleAssignmentDto, and the
                            // entity setter is public; any other name is skipped silently.
                            if (propinfo != null && dtopropinfo != null && inputpropinfo != null
                                && propinfo.SetMethod != null && propinfo.SetMethod.IsPublic)
                            {
                                var value = dtopropinfo.GetValue(item);
                                propinfo.SetValue(select, value);
                            }
                        }
                    }
                }
            } else {
                // Without Props, every dto is matched by Id regardless of FlagGuid and mapped onto
                // the entity in full.
                foreach (var dto in dtos) {
                    var change = query.FirstOrDefault(x => x.Id == dto.Id);
                    
                    if (change != null) {
                        ObjectMapper.Map<SettleAssignmentDto, SettleAssignment>(dto, change);
                        changeList.Add(change);
                    }
                }
            }

            // Every changed row is written in one UpdateManyAsync call, and the result echoes the
            // updated entities mapped back to dtos.
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
            
            var itemDtos = ObjectMapper.Map<List<SettleAssignment>, List<SettleAssignmentDto>>(changeList);
            
            return new PagedResultDto<SettleAssignmentDto>(itemDtos.Count(), itemDtos);
        }

    }
}
