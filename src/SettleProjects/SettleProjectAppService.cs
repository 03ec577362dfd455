/*
 * Serves settlement projects through ABP's CRUD application service, and adds a filtered, sorted
 * and paged listing, two reshaped listings built on it, and a recalculation of one project's staff
 * counts, working days and amount. The listing narrows the repository query in a fixed order:
 * first the cascade filter from CommonAppService, then the free-text filter, then optional JSON
 * SelectTypes criteria, before it sorts, counts and pages. The select and table listings call that
 * listing and only remap its items. Refresh loads one project within the same cascade scope. It
 * regroups the project's assignment-staff rows by staff, year and month, and writes
 * per-title-level totals back onto the entity before mapping it.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.ProjectManagement.Commons;
using Sylavex.ProjectManagement.Projects;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;

namespace Sylavex.ProjectManagement.SettleProjects
{

    /// <summary>
    /// 结算项目 应用程序服务类。
    /// </summary>
    [Authorize("ProjectManagement.SettleProject")]
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>, ISettleProjectAppService
    {
        /// <summary>
        /// Reads use the base policy, which the class-level Authorize attribute also requires,
        /// while create, update and delete each need their own stricter policy.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "ProjectManagement.SettleProject";
        protected override string GetListPolicyName { get; set; } = "ProjectManagement.SettleProject";
        protected override string CreatePolicyName { get; set; } = "ProjectManagement.SettleProject.Create";
        protected override string UpdatePolicyName { get; set; } = "ProjectManagement.SettleProject.Update";
        protected override string DeletePolicyName { get; set; } = "ProjectManagement.SettleProject.Delete";

        public SettleProjectAppService(

            ICurrentUser currentUser,

            IRepository<UserOrganization> userOrgsRepository,
            IRepository<Organization, Guid> orgRepository,

            CommonAppService commonAppService,
            IRepository<ProjectStaff> projectStaffRepository,
            IRepository<SettleStaff> staffRepository,
            IRepository<SettleAssignmentStaffs.SettleAssignmentStaff> assignmentStaffRepository,
            IRepository<SettleAssignments.SettleAssignment> assignmentRepository,

            ISettleProjectRepository repository
        ) : base(repository)
        {
            _repository = repository;
            _currentUser = currentUser;
            _commonAppService = commonAppService;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;

            _projectStaffRepository = projectStaffRepository;
            _staffRepository = staffRepository;
            _assignmentStaffRepository = assignmentStaffRepository;
            _assignmentRepository = assignmentRepository;
        }

        private readonly ISettleProjectRepository _repository;

        private ICurrentUser _currentUser;

        private readonly IRepository<Organization, Guid> _orgRepository;

        private readonly IRepository<UserOrganization> _userOrgsRepository;

        private readonly IRepository<ProjectStaff> _projectStaffRepository;
        private readonly IRepository<SettleStaff> _staffRepository;
        private readonly IRepository<SettleAssignmentStaffs.SettleAssignmentStaff> _assignmentStaffRepository;
        private readonly IRepository<SettleAssignments.SettleAssignment> _assignmentRepository;

        private CommonAppService _commonAppService;

        /// <summary>
        /// Passed unchanged to FilterByCascadeIds by both GetListAsync and Refresh, so a project
        /// missing from the listing is also missing from Refresh.
        /// </summary>
        private bool flagCascadeId = true;

        /// <summary>
        /// 获取 结算项目 分页列表。
        /// </summary>
        /// <param name="input">查询条件和分页设置。</param>
        /// <returns>结算项目 分页列表。</returns>
        public override async Task<PagedResultDto<SettleProjectDto>> GetListAsync(GetInputDto input)
        {

            var query = await _repository.GetQueryableAsync();

            //1.CascadeId 中包含过滤
            query = await _commonAppService.FilterByCascadeIds<SettleProject>(query, flagCascadeId);

            //2.input.Filter 过滤。Filter is searched in the modules defined in the parentheses here----注意！改变类型input.Filter一定要改此行。
            query = FilterByInputFilter(query, input.Filter);

            // SelectTypes is a JSON string that is deserialized into SelectTypesDto. Malformed
            // JSON makes JsonSerializer throw, and each criterion inside it is applied only when
            // present.
            if (!string.IsNullOrWhiteSpace(input.SelectTypes))
            {
                SelectTypesDto selectType = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);

                //-------------------公司

                if (selectType.BuildCompanyId is not null)
                {
                    query = query.Where(x => x.BuildCompanyId == selectType.BuildCompanyId);
                }
                // --------------------是否结算

                if (!string.IsNullOrWhiteSpace(selectType.SettlementStatus))
                {
                    // Only the exact texts 已结 and 未结 filter on FlagSettlement; any other non-empty
                    // value leaves the query unfiltered.
                    if (selectType.SettlementStatus == "已结")
                        query = query.Where(x => x.FlagSettlement == true);

                    if (selectType.SettlementStatus == "未结")
                        query = query.Where(x => x.FlagSettlement == false);
                }

                // --------------------部门

                if (!string.IsNullOrWhiteSpace(selectType.DepartmentId))
                {
                    // The department criterion is matched against OwnerCompanyId. A value that is
                    // not a valid Guid makes Guid.Parse throw a FormatException.
                    var depId = Guid.Parse(selectType.DepartmentId);
                    query = query.Where(x => x.OwnerCompanyId == depId);
                }

            }


            // With no sorting given, the newest numbers come first. Sorting is a Dynamic LINQ
            // string such as "Name ASC", so it must name a real property.
            if (input.Sorting.IsNullOrWhiteSpace())
            {
                input.Sorting = "Number DESC";
            }

            query = query.OrderBy(input.Sorting);

            // The count is taken after every filter but before Skip and Take, so TotalCount covers
            // the whole filtered set. For example, 45 matches with SkipCount 40 and MaxResultCount
            // 10 return 5 items and a total of 45.
            var totalCount = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();


            var itemDtos = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(items);

            return new PagedResultDto<SettleProjectDto>(totalCount, itemDtos);
        }


        public async Task<PagedResultDto<SettleProjectSelectDto>> GetListSelectAsync(GetInputDto input)
        {

            // This uses the override above, with its cascade and SelectTypes filters. The cast
            // assumes Items is a List.
            var result = await GetListAsync(input);

            var itemDtos = ObjectMapper.Map<List<SettleProjectDto>, List<SettleProjectSelectDto>>((List<SettleProjectDto>)result.Items);

            // TotalCount is passed through from the underlying listing, so the paging metadata
            // matches the unmapped result.
            return new PagedResultDto<SettleProjectSelectDto>(result.TotalCount, itemDtos);
        }


        public async Task<PagedResultDto<SettleProjectTableDto>> GetListTableAsync(GetInputDto input)
        {

            // Same as the select list: the filtered listing above is used.
            var result = await GetListAsync(input);

            // Only the item shape differs from the select listing, because the same DTO list is
            // mapped to SettleProjectTableDto.
            var itemDtos = ObjectMapper.Map<List<SettleProjectDto>, List<SettleProjectTableDto>>((List<SettleProjectDto>)result.Items);

            return new PagedResultDto<SettleProjectTableDto>(result.TotalCount, itemDtos);
        }

        #region private 方法

        private static IQueryable<SettleProject> FilterByInputFilter(IQueryable<SettleProject> query, string inputFilter)
        {
            // An empty or whitespace filter returns the query untouched, which skips building the
            // expression.
            if (string.IsNullOrWhiteSpace(inputFilter)) { return query; }

            // These property names are handed to LambdaExpressionBuilder, which builds the
            // predicate from them and the filter text. A new searchable field has to be added to
            // this array.
            string[] propertyIdentifierList = new string[] { "Id", "Number", "Name", "BuildCompanyId" };
            Expression<Func<SettleProject, bool>> filter = LambdaExpressionBuilder.GetCommonFilterExpression<SettleProject>(propertyIdentifierList, inputFilter);

            query = query.Where(filter);

            return query;
        }

        #endregion

        //-----------------------刷新

        public async Task<bool> RefreshAllAsync()
        {
            // Every settlement project is loaded into memory without the cascade filter and is
            // written back as loaded. Unlike Refresh, no totals are recomputed here.
            var items = (await _repository.GetQueryableAsync()).ToList();

            var flagUpdate = true;

            if (flagUpdate)
            {
                await _repository.UpdateManyAsync(items);
            }

            // True comes back once UpdateManyAsync completes; an exception from the repository
            // propagates instead.
            return true;
        }

        /// <summary>
        /// Beyond the class-level read policy, this recalculation also requires the update policy.
        /// </summary>
        [Authorize("ProjectManagement.SettleProject.Update")]
        public async Task<SettleProjectDto> Refresh(Guid id)
        {
            var query = await _commonAppService.FilterByCascadeIds(await _repository.GetQueryableAsync(), flagCascadeId);
            var item = query.FirstOrDefault(x => x.Id == id) ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(SettleProject), id);

            // Assignment-staff rows are matched by ProjectId and materialized, so the grouping
            // below runs in memory.
            var assignmentStaffList = (await _assignmentStaffRepository.GetQueryableAsync()).Where(x => x.ProjectId == id).ToList();


            var staffQuery = await _staffRepository.GetQueryableAsync();

            // The counters are reset before accumulating, so a repeated refresh gives the same
            // totals instead of adding to the previous ones. An id that matches no project in
            // the caller's scope ends above in a not-found error.
            item.SettlementProfessorSum = 0;
            item.SettlementSeniorSum = 0;
            item.SettlementMiddleSum = 0;
            item.SettlementJuniorSum = 0;
            item.SettlementOtherSum = 0;

            item.ProfessorSumDay = 0;
            item.SeniorSumDay = 0;
            item.MiddleSumDay = 0;
            item.JuniorSumDay = 0;
            item.OtherSumDay = 0;

            // Grouping by StaffId makes each staff count once in the headcount of a level, however
            // many assignment rows that staff has.
            var staffGroup = assignmentStaffList.GroupBy(x => x.StaffId);
            foreach (var group in staffGroup)
            {
                // A StaffId that matches no SettleStaff falls into the Other bucket at the
                // switch.
                var staff = staffQuery.FirstOrDefault(x => x.Id == group.Key);

                //按年月合并日志
                var logsum = 0;
                // All of one staff's rows for the same year and month are combined with BitLogicOr
                // before the result of Bit1Get is counted. So two rows in the same month are
                // counted once as a combined value, not added separately. For example, if month 3
                // yields a count of 5 and month 4 yields 7, logsum becomes 12.
                var staffYearGroup = group.GroupBy(x => x.Year);
                foreach (var staffYear in staffYearGroup)
                {
                    var staffMonthGroup = staffYear.GroupBy(x => x.Month);
                    foreach (var staffMonth in staffMonthGroup)
                    {
                        // The accumulator starts at zero for each month, so a month's value never
                        // carries over into the next month.
                        int logAssignment = 0;
                        foreach (var assignmentStaff in staffMonth)
                        {
                            logAssignment = logAssignment.BitLogicOr(assignmentStaff.LogAssignment);
                        }
                        logsum += logAssignment.Bit1Get().Count();
                    }
                }

                // TitleLevel is compared with the member names of TitleLevels, so the stored text
                // must match a name exactly. Any other text, or a missing staff, is counted as
                // Other.
                switch (staff?.TitleLevel)
                {
                    case nameof(TitleLevels.教高):
                        // Each staff adds one to the headcount of its level and adds its logsum to
                        // that level's day total. Two 高级 staff with 12 and 8 days give
                        // SettlementSeniorSum 2 and SeniorSumDay 20.
                        item.SettlementProfessorSum++;
                        item.ProfessorSumDay += logsum;
                        break;
                    case nameof(TitleLevels.高级):
                        item.SettlementSeniorSum++;
                        item.SeniorSumDay += logsum;
                        break;
                    case nameof(TitleLevels.中级):
                        item.SettlementMiddleSum++;
                        item.MiddleSumDay += logsum;
                        break;
                    case nameof(TitleLevels.助理):
                        item.SettlementJuniorSum++;
                        item.JuniorSumDay += logsum;
                        break;
                    default:
                        item.SettlementOtherSum++;
                        item.OtherSumDay += logsum;
                        break;
                }
            }


            // Price fields are multiplied by whole days and the total is divided by 10000, so the
            // amount is stored in units of ten thousand. Example: a price of 1500 per day times 20
            // days is 30000, stored as 3. The prices are decimal, so the division keeps fractions.
            item.SettlementAmoun = ((item.PriceProfessorSum * item.ProfessorSumDay) +
                                    (item.PriceSeniorSum * item.SeniorSumDay) +
                                    (item.PriceMiddleSum * item.MiddleSumDay) +
                                    (item.PriceJuniorSum * item.JuniorSumDay) +
                                    (item.PriceOtherSum * item.OtherSumDay)) / 10000;

            // The returned DTO carries the reset and recomputed counts, day totals and
            // SettlementAmoun from the entity loaded above.
            return ObjectMapper.Map<SettleProject, SettleProjectDto>(item);
        }
    }
}
