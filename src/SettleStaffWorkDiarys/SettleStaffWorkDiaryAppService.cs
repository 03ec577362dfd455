/*
 * Serves create, read, update and delete calls for staff work diary records on top of ABP's
 * CrudAppService, with policy-based authorization on the class and on each write. The list
 * endpoints turn escaped line breaks in the filter into real ones, then call the base paged query.
 * Two of them remap the results to select or table DTOs. Batch update and delete first narrow the
 * repository query through the common service's cascade-id filter, so they only touch records that
 * pass it. GetCalWorkDiary builds unsaved create DTOs, one per staff member and year, from the
 * assignment-staff rows of a project or an assignment.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Services;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using AutoMapper.Internal.Mappers;
using Sylavex.ProjectManagement.Commons;
using Volo.Abp.Users;
using Volo.Abp.Domain.Repositories;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Sylavex.CommonService;
using System.Linq.Expressions;
using System.Linq;
using Sylavex.ClassLibrary;
using Volo.Abp.Application.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleAssignments;
using System.Reflection;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys
{
    [Authorize("ProjectManagement.SettleStaffWorkDiary")]
    public partial class SettleStaffWorkDiaryAppService : CrudAppService<SettleStaffWorkDiary, SettleStaffWorkDiaryDto, Guid, GetInputDto, CreateUpdateSettleStaffWorkDiaryDto, CreateUpdateSettleStaffWorkDiaryDto>, ISettleStaffWorkDiaryAppService
    {
        private readonly ISettleStaffWorkDiaryRepository _repository; // 添加私有字段
        private readonly IRepository<Organization, Guid> _orgRepository;
        private readonly IRepository<UserOrganization> _userOrgsRepository;
        private readonly IRepository<SettleAssignmentStaff> _settleAssignmentStaffsRepository;
        private readonly IRepository<SettleProject> _settleProjectRepository;
        private readonly IRepository<SettleAssignment> _settleAssignmentRepository;
        private readonly IRepository<SettleStaff> _settleStaffRepository;
        private ICurrentUser _currentUser;

        /// <summary>
        /// These override the policy names the base CrudAppService checks for its get, list,
        /// create, update and delete endpoints. Reading uses the same policy as the class, while
        /// writes need the more specific .Create, .Update or .Delete name.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "ProjectManagement.SettleStaffWorkDiary";
        protected override string GetListPolicyName { get; set; } = "ProjectManagement.SettleStaffWorkDiary";
        protected override string CreatePolicyName { get; set; } = "ProjectManagement.SettleStaffWorkDiary.Create";
        protected override string UpdatePolicyName { get; set; } = "ProjectManagement.SettleStaffWorkDiary.Update";
        protected override string DeletePolicyName { get; set; } = "ProjectManagement.SettleStaffWorkDiary.Delete";

        /// <summary>
        /// Passed to FilterByCascadeIds by PutList and DeleteList, and it starts as true.
        /// </summary>
        private bool flagCascadeId = true;
        private CommonAppService _commonAppService;
        /// <summary>
        /// The base class receives the same repository that is stored in _repository, so the
        /// inherited CRUD calls and the batch methods here work on one store.
        /// </summary>
        public SettleStaffWorkDiaryAppService
        (
            CommonAppService commonAppService,
            ICurrentUser currentUser,
            IRepository<Organization, Guid> orgRepository,
            IRepository<UserOrganization> userOrgsRepository,

            IRepository<SettleAssignmentStaff> settleAssignmentStaff,
            IRepository<SettleProject> settleProjectRepository,
            IRepository<SettleAssignment> settleAssignmentRepository,
            IRepository<SettleStaff> settleStaffRepository,
            ISettleStaffWorkDiaryRepository repository
        ) : base(repository)
        {
            _repository = repository;

            _currentUser = currentUser;
            _commonAppService = commonAppService;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;

            _settleAssignmentStaffsRepository = settleAssignmentStaff;
            _settleProjectRepository = settleProjectRepository;
            _settleAssignmentRepository = settleAssignmentRepository;
            _settleStaffRepository = settleStaffRepository;
        }

        

        public async override Task<PagedResultDto<SettleStaffWorkDiaryDto>> GetListAsync(GetInputDto input)
        {
            // The client sends line breaks as the two characters backslash and n. Replacing them
            // with real newlines lets a filter typed as a\nb reach the base query as two lines.
            // Null, empty or whitespace filters are left as they are.
            if (!string.IsNullOrWhiteSpace(input.Filter))
                input.Filter = input.Filter.Replace("\\n", "\n");

            return await base.GetListAsync(input);
        }

        #region 组合请求
        /// <summary>
        /// Runs the same base paged query as GetListAsync and only remaps the items to the select
        /// DTO. TotalCount is copied from the base result, so paging still reflects every matching
        /// record rather than just this page.
        /// </summary>
        public async Task<PagedResultDto<SettleStaffWorkDiarySelectDto>> GetListSelectAsync(GetInputDto input)
        {
            if (!string.IsNullOrWhiteSpace(input.Filter))
                input.Filter = input.Filter.Replace("\\n", "\n");

            PagedResultDto<SettleStaffWorkDiaryDto> result = await base.GetListAsync(input).ConfigureAwait(false);

            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiaryDto>, List<SettleStaffWorkDiarySelectDto>> (result.Items.ToList());
            return new PagedResultDto<SettleStaffWorkDiarySelectDto>
            (
                result.TotalCount,
                itemDtos
            );
        }

        /// <summary>
        /// Works like GetListSelectAsync, but maps the page items to the table DTO.
        /// </summary>
        public async Task<PagedResultDto<SettleStaffWorkDiaryTableDto>> GetListTableAsync(GetInputDto input)
        {
            if (!string.IsNullOrWhiteSpace(input.Filter))
                input.Filter = input.Filter.Replace("\\n", "\n");

            PagedResultDto<SettleStaffWorkDiaryDto> result = await base.GetListAsync(input).ConfigureAwait(false);

            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiaryDto>, List<SettleStaffWorkDiaryTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleStaffWorkDiaryTableDto>
            (
                result.TotalCount,
                itemDtos
            );
        }
        /// <summary>
        /// Returns the query unchanged for a null, empty or whitespace filter. Otherwise it adds a
        /// predicate built by LambdaExpressionBuilder over the StaffId and StaffName properties, so
        /// the filter text is matched against those two properties only.
        /// </summary>
        private static IQueryable<SettleStaffWorkDiary> FilterByInputFilter(IQueryable<SettleStaffWorkDiary> query, string inputFilter)
        {
            if (string.IsNullOrWhiteSpace(inputFilter))
                return query;

            var filters = new string[] {
                "StaffId","StaffName"
            };

            Expression<Func<SettleStaffWorkDiary, bool>> filter = LambdaExpressionBuilder.GetCommonFilterExpression<SettleStaffWorkDiary>(filters, inputFilter);
            query = query.Where(filter);

            return query;
        }
        #endregion
        #region 增加、修改、删除 - 组合请求
        /// <summary>
        /// 刷新所有
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RefreshAllAsync()
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);

            // ToList loads every record of the table into memory, so the cost grows with the table
            // size.
            var items = query.ToList();


            bool flagUpdate = true;

            if (flagUpdate)
            {
                foreach (var item in items)
                {

                }
                await _repository.UpdateManyAsync(items).ConfigureAwait(false);
            }

            return true;
        }

        /// <summary>
        /// 增加 - 用户组合请求  
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("ProjectManagement.SettleStaffWorkDiary.Create")]
        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> PostList(List<CreateUpdateSettleStaffWorkDiaryDto> input)
        {
            // The response count is the number of records inserted, which equals the input length.
            // An empty list gives an empty result with a count of zero.
            var items = ObjectMapper.Map<List<CreateUpdateSettleStaffWorkDiaryDto>, List<SettleStaffWorkDiary>> (input);

            await _repository.InsertManyAsync(items);

            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(items);
            return new PagedResultDto<SettleStaffWorkDiaryDto>
            (
                itemDtos.Count(),
                itemDtos
            );
        }

        /// <summary>
        /// 修改 - 用户组合请求 - safari edge 不支持 - PathPair
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("ProjectManagement.SettleStaffWorkDiary.Update")]
        public async Task<PagedResultDto<SettleStaffWorkDiaryDto>> PutList(PutListDto input)
        {
            // Props names the properties to copy. When it is null, each whole DTO is mapped onto
            // its entity instead.
            var changeProps = input.Props;
            var dtos = input.Dtos;

            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // The query is narrowed before any lookup, so a DTO whose Id is missing or excluded by
            // the cascade filter is skipped silently instead of raising an error.
            query = await _commonAppService.FilterByCascadeIds<SettleStaffWorkDiary>(query, flagCascadeId).ConfigureAwait(false);

            List<SettleStaffWorkDiary> changeList = new List<SettleStaffWorkDiary>();
            // 修改
            if (changeProps != null)
            {
                Type type = typeof(SettleStaffWorkDiary);
                Type dtotype = typeof(SettleStaffWorkDiaryDto);

                foreach (var item in dtos)
                {
                    // Each DTO triggers its own database lookup, so a batch of n items issues n
                    // queries.
                    var select = query.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (select != null)
                    {
                        changeList.Add(select);

                        foreach (var prop in changeProps)
                        {
                            // Each name is looked up on both the entity type and the DTO type, and
                            // a name missing on either is ignored. The DTO value is assigned as it
                            // is, so the two property types must be compatible or SetValue throws.
                            PropertyInfo propinfo = type.GetProperty(prop);
                            PropertyInfo dtopropinfo = dtotype.GetProperty(prop);
                            if (propinfo != null && dtopropinfo != null)
                            {
                                object value = dtopropinfo.GetValue(item);
                                propinfo.SetValue(select, value);
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var dto in dtos)
                {
                    var change = query.Where(x => x.Id == dto.Id).FirstOrDefault();
                    if (change != null)
                    {
                        // The DTO is mapped onto the loaded entity in place rather than into a new
                        // object, so the instance that keeps its Id is the one that gets updated.
                        ObjectMapper.Map<SettleStaffWorkDiaryDto, SettleStaffWorkDiary> (dto, change);
                        changeList.Add(change);
                    }
                }
            }


            // Only entities that were found are saved and returned, so the response count can be
            // lower than the number of DTOs sent.
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);

            var itemDtos = ObjectMapper.Map<List<SettleStaffWorkDiary>, List<SettleStaffWorkDiaryDto>>(changeList);
            return new PagedResultDto<SettleStaffWorkDiaryDto>
            (
               itemDtos.Count(),
                itemDtos
            );
        }

        /// <summary>
        /// 删除 - 用户组合请求
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("ProjectManagement.SettleStaffWorkDiary.Delete")]
        public async Task<bool> DeleteList(List<SettleStaffWorkDiaryDto> input)
        {
            // Only the Id of each DTO is used, and its other fields are ignored.
            var ids = input.Select(x => x.Id).ToList();

            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds<SettleStaffWorkDiary>(query, flagCascadeId).ConfigureAwait(false);

            // Ids that do not exist or are excluded by the cascade filter are ignored. The method
            // returns true even when nothing was deleted.
            var items = query.Where(x => ids.Contains(x.Id)).ToList();

            await _repository.DeleteManyAsync(items);
            return true;
        }

        /// <summary>
        /// When flagProject is true, rows are selected by ProjectId, and when it is false, by
        /// AssignmentId, with the same id argument either way. Nothing is saved to the database;
        /// the DTOs are only built and returned.
        /// </summary>
        public async Task<List<CreateUpdateSettleStaffWorkDiaryDto>> GetCalWorkDiary(Guid id, bool flagProject = true)
        {
            IQueryable<SettleAssignmentStaff> assignmentStaffQuery = null;
            if (flagProject)
                assignmentStaffQuery = (await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.ProjectId == id);
            else
                assignmentStaffQuery = (await _settleAssignmentStaffsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.AssignmentId == id);

            // Rows are sorted by Year and then Month before they are grouped by StaffId.
            var assignmentStaffGroup = assignmentStaffQuery.OrderBy(x => x.Year).ThenBy(x => x.Month).GroupBy(x => x.StaffId);
  
            List<CreateUpdateSettleStaffWorkDiaryDto> itemDtos = new List<CreateUpdateSettleStaffWorkDiaryDto>();
            foreach (var group in assignmentStaffGroup)
            {
                foreach (var assignmentStaff in group)
                {
                    // Searches the DTOs built so far for one with the same staff and year, and
                    // creates one if none exists. For example, one staff member with rows in
                    // months 11 and 12 of year Y and month 1 of year Y+1 yields two DTOs, and the
                    // first one receives both year-Y rows.
                    var dto = itemDtos.Where(x =>
                        x.StaffId == assignmentStaff.StaffId &&
                        x.Year == assignmentStaff.Year
                    ).FirstOrDefault();
                    if (dto == null)
                    {
                        dto = new CreateUpdateSettleStaffWorkDiaryDto()
                        {
                            StaffId = assignmentStaff.StaffId,
                            StaffName = assignmentStaff.StaffName,
                            Year = assignmentStaff.Year,
                        };
                        itemDtos.Add(dto);
                    }


                    // Each assignment-staff row is passed, together with the DTO for its staff
                    // member and year, to StaffWorkSwitchCal. That way one DTO gathers all the
                    // rows of one staff member in one year.
                    StaffWorkSwitchCal(assignmentStaff, dto);

                }
            }

            // The returned DTOs use the same create type that PostList accepts.
            return itemDtos;
        }

        #endregion 
    }
}
