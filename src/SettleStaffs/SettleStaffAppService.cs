/*
 * Manages staff records: creating, reading, updating, deleting, bulk importing and merging them.
 * Lookups by id, listing, batch update and delete run the query through the shared cascade-id
 * filter, so only staff under the caller's visible organizations are touched. Single-record
 * methods check that filtered query for the id first and return null, false or nothing when it is
 * absent, then hand off to the CRUD base class. Create, update and bulk import take the CascadeId
 * from the staff member's company organization. Deletion is refused while assignment records still
 * point at the staff member, and merging moves those assignments to the kept record before
 * deleting the other.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ClassLibrary;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.ProjectManagement.Commons;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleCompanys;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;

namespace Sylavex.ProjectManagement.SettleStaffs
{
    /// <summary>
    /// Reading requires the base permission at class level, and each write method adds its own
    /// Create, Update or Delete permission on top.
    /// </summary>
    [Authorize("ProjectManagement.SettleStaff")]
    public class SettleStaffAppService : CrudAppService<SettleStaff, SettleStaffDto, Guid, GetInputDto, CreateUpdateSettleStaffDto, CreateUpdateSettleStaffDto>, ISettleStaffAppService
    {
        /// <summary>
        /// The custom staff repository, also passed to the base class, which uses it for its own
        /// CRUD calls.
        /// </summary>
        private readonly ISettleStaffRepository _repository;
        private ICurrentUser _currentUser;
        /// <summary>
        /// Organization lookup, used to turn a CompanyId (or a department name under that company)
        /// into its CascadeId.
        /// </summary>
        private readonly IRepository<Organization, Guid> _orgRepository;
        private readonly IRepository<UserOrganization> _userOrgsRepository;
        private readonly IRepository<SettleCompany> _settleCompanyRepository;
        private CommonAppService _commonAppService;
        private readonly IRepository<SettleStaffWorkDiary> _staffWorkDiaryRepository;
        private IRepository<SettleProject> _settleProjectRepository;
        /// <summary>
        /// Assignment rows reference staff by StaffId; their presence blocks deletion and they are
        /// moved during a merge.
        /// </summary>
        private readonly IRepository<SettleAssignmentStaff> _settleAssignmentStaffsRepository;

        protected override string GetPolicyName { get; set; } = "ProjectManagement.SettleStaff";
        protected override string GetListPolicyName { get; set; } = "ProjectManagement.SettleStaff";
        /// <summary>
        /// The Create, Update and Delete policies are separate from the read policy, so a role can
        /// list staff without being able to change them.
        /// </summary>
        protected override string CreatePolicyName { get; set; } = "ProjectManagement.SettleStaff.Create";
        protected override string UpdatePolicyName { get; set; } = "ProjectManagement.SettleStaff.Update";
        protected override string DeletePolicyName { get; set; } = "ProjectManagement.SettleStaff.Delete";

        private bool flagCascadeId = true;  // 是否 级联过滤
        /// <summary>
        /// All dependencies are injected. The staff repository must also go to the base constructor
        /// so the inherited CRUD operations act on the same store.
        /// </summary>
        public SettleStaffAppService(ICurrentUser currentUser, CommonAppService commonAppService, IRepository<Organization, Guid> orgRepository, IRepository<SettleStaffWorkDiary> staffWorkDiaryRepository, IRepository<UserOrganization> userOrgsRepository, IRepository<SettleProject> settleProjectRepository, IRepository<SettleAssignmentStaff> settleAssignmentStaffsRepository, IRepository<SettleCompany> settleCompanyRepository
        , ISettleStaffRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _currentUser = currentUser;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;
            _settleCompanyRepository = settleCompanyRepository;
            _staffWorkDiaryRepository = staffWorkDiaryRepository;
            _settleProjectRepository = settleProjectRepository;
            _settleAssignmentStaffsRepository = settleAssignmentStaffsRepository;
        }

        /// <summary>
        /// 创建
        /// </summary>
        /// <returns></returns>
        public override async Task<SettleStaffDto> CreateAsync(CreateUpdateSettleStaffDto input)
        {

            // The org query is built even when CompanyId is null; it is only enumerated inside the
            // branch below.
            var query = await _orgRepository.GetQueryableAsync();

            // When the company id matches an organization, the new staff record inherits that
            // organization's CascadeId. If no organization matches, the CascadeId from the input
            // is kept unchanged.
            if (input.CompanyId != null)
            {
                var orgresult = query.FirstOrDefault(x => x.Id == input.CompanyId);
                if (orgresult != null)
                {
                    input.CascadeId = orgresult.CascadeId;
                }
            }

            var outputDto = await base.CreateAsync(input);
            return outputDto;
        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="id"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<SettleStaffDto> UpdateAsync(Guid id, CreateUpdateSettleStaffDto input)
        {
            // Visibility check: if the record does not exist or lies outside the caller's cascade
            // scope, the method returns null instead of updating or throwing.
            var query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            if (query.Count() == 0)
            {
                return null;
            }

            var orgQuery = await _orgRepository.GetQueryableAsync();

            // CascadeId is re-derived from the company on every update, so moving a staff member
            // to another company also moves them into that company's cascade scope.
            if (input.CompanyId != null)
            {
                var orgresult = orgQuery.FirstOrDefault(x => x.Id == input.CompanyId);
                if (orgresult != null)
                {
                    input.CascadeId = orgresult.CascadeId;
                }
            }

            var outputDto = await base.UpdateAsync(id, input);
            return outputDto;
        }

        /// <summary>
        /// 实体详情
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<SettleStaffDto> GetAsync(Guid id)
        {
            // Same visibility gate as update. An existing record outside the caller's scope
            // returns null, just like a missing id.
            var query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            if (query.Count() == 0)
            {
                return null;
            }
            var outputDto = await base.GetAsync(id);
            return outputDto;
        }

        /// <summary>
        /// 单个删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            // Deletion is silent: if the record is out of scope, or still has assignment rows, the
            // method returns without deleting and without signalling failure.
            var query = await _repository.GetQueryableAsync();
            query = query.Where(x => x.Id == id);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            if (query.Count() == 0) return;

            // 判断是否有关联业务数据
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync();
            assignmentStaffQuery = assignmentStaffQuery.Where(x => x.StaffId == id);

            // Any assignment row for this staff id blocks deletion, whatever project it belongs
            // to.
            if (assignmentStaffQuery.Count() > 0) return;  // 业务数据跳出

            await base.DeleteAsync(id);
        }

        /// <summary>
        /// 列表查询
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public override async Task<PagedResultDto<SettleStaffDto>> GetListAsync(GetInputDto input)
        {
            // The cascade filter is applied before the keyword and SelectTypes filters, so later
            // filters can only narrow the visible set.
            var query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);

            query = FilterByInputFilter(query, input.Filter);
            if (!string.IsNullOrWhiteSpace(input.SelectTypes))
            {
                // SelectTypes arrives as a JSON string and is deserialized into the nested
                // SelectTypesDto. A CompanyId or DepartmentId that is not a valid Guid makes
                // Guid.Parse throw.
                var selectTypesDto = JsonSerializer.Deserialize<SelectTypesDto>(input.SelectTypes);
                if (selectTypesDto.ProjectId.HasValue)
                {
                    // Given a project id, the list keeps only staff whose company is the project's
                    // building company. If the project is not found, this filter is skipped.
                    var project = await _settleProjectRepository.FirstOrDefaultAsync(x => x.Id == selectTypesDto.ProjectId);
                    if (project != null) query = query.Where(x => x.CompanyId == project.BuildCompanyId); //除开跨单位支援人员
                }
                if (!string.IsNullOrWhiteSpace(selectTypesDto.CompanyId))
                {
                    var coId = Guid.Parse(selectTypesDto.CompanyId);
                    query = query.Where(x => x.CompanyId == coId);
                }
                if (!string.IsNullOrWhiteSpace(selectTypesDto.DepartmentId))
                {
                    var depId = Guid.Parse(selectTypesDto.DepartmentId);
                    query = query.Where(x => x.DepartmentId == depId);
                }

                // Only the two literal status values add a filter; any other non-empty value
                // leaves both working and non-working staff in the list.
                if (!string.IsNullOrWhiteSpace(selectTypesDto.WorkingStatus))
                {
                    if (selectTypesDto.WorkingStatus == "在职") query = query.Where(x => x.FlagWorking);
                    if (selectTypesDto.WorkingStatus == "离职") query = query.Where(x => !x.FlagWorking);
                }

                if (!string.IsNullOrWhiteSpace(selectTypesDto.TitleLevel)) query = query.Where(x => x.TitleLevel == selectTypesDto.TitleLevel);
            }

            // Sorting is a dynamic LINQ string, so a column name that does not exist on
            // SettleStaff fails when OrderBy is applied.
            if (input.Sorting.IsNullOrWhiteSpace()) input.Sorting = "Department DESC";
            query = query.OrderBy(input.Sorting);
            //分页
            int totalCount = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();

            var itemDtos = ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(items);

            return new PagedResultDto<SettleStaffDto>(totalCount, itemDtos);
        }

        /// <summary>
        /// Reuses GetListAsync, so filtering, sorting and paging are identical; only the projection
        /// to the lighter select DTO differs.
        /// </summary>
        public async Task<PagedResultDto<SettleStaffSelectDto>> GetListSelectAsync(GetInputDto input)
        {
            var result = await GetListAsync(input);
            var itemDtos = ObjectMapper.Map<List<SettleStaffDto>, List<SettleStaffSelectDto>>(result.Items.ToList());
            return new PagedResultDto<SettleStaffSelectDto>(result.TotalCount, itemDtos);
        }
        /// <summary>
        /// Same pipeline as the select variant, projected to the table DTO.
        /// </summary>
        public async Task<PagedResultDto<SettleStaffTableDto>> GetListTableAsync(GetInputDto input)
        {
            var result = await GetListAsync(input);
            var itemDtos = ObjectMapper.Map<List<SettleStaffDto>, List<SettleStaffTableDto>>(result.Items.ToList());
            return new PagedResultDto<SettleStaffTableDto>(result.TotalCount, itemDtos);
        }

        #region 扩展接口
        /// <summary>
        /// 根据过滤参数内容过滤
        /// </summary>
        /// <param name="query"></param>
        /// <param name="inputFilter"></param>
        /// <returns></returns>
        private static IQueryable<SettleStaff> FilterByInputFilter(IQueryable<SettleStaff> query, string inputFilter)
        {
            // An empty or whitespace filter returns the query unchanged; otherwise one expression
            // over the listed field names is applied.
            if (string.IsNullOrWhiteSpace(inputFilter)) return query;
            string[] filterFields = { "Name", "CompanyNameShort", "Department", "TitleLevel", "Degree", "Profession", "SpecializedField", "CompanyId" };

            var expression = LambdaExpressionBuilder.GetCommonFilterExpression<SettleStaff>(filterFields, inputFilter);
            query = query.Where(expression);
            return query;
        }

        /// <summary>
        /// The shape of the JSON in GetInputDto.SelectTypes. Empty-string fields mean no filter on
        /// that field.
        /// </summary>
        class SelectTypesDto
        {
            public Guid? ProjectId { get; set; }
            /// <summary>
            /// 在职/离职  //全部不做筛选
            /// </summary>
            public string WorkingStatus { get; set; }
            /// <summary>
            /// 部门
            /// </summary>
            public string DepartmentId { get; set; }
            /// <summary>
            /// 职称等级
            /// </summary>
            public string TitleLevel { get; set; }

            public string CompanyId { get; set; }
        }
        #endregion


        /// <summary>
        /// Loads every staff record without the cascade filter and passes the whole list back to
        /// UpdateManyAsync. The result is always true.
        /// </summary>
        public async Task<bool> RefreshAllAsync()
        {
            var query = await _repository.GetQueryableAsync();
            var items = query.ToList();
            bool flagUpdate = true;
            if (flagUpdate)
            {
                await _repository.UpdateManyAsync(items);
            }


            return true;
        }

        [Authorize("ProjectManagement.SettleStaff.Create")]
        public async Task<PagedResultDto<SettleStaffDto>> PostList(List<CreateUpdateSettleStaffDto> input)
        {
            // The existing staff table is loaded into memory once, so the duplicate checks below
            // make no further database round-trips.
            var query = (await _repository.GetQueryableAsync()).ToList();
            var orgQuery = await _orgRepository.GetQueryableAsync();
            var dtos = new List<CreateUpdateSettleStaffDto>();
            foreach (var dto in input)
            {

                // An entry counts as a duplicate when Name and CompanyId both match, either an
                // entry already accepted in this batch or a stored record. For example, two
                // entries with the same name and company in one request keep only the first.
                var sameName = dtos.Where(x => x.Name == dto.Name && x.CompanyId == dto.CompanyId);
                //本次提交出本次提交数据验重
                if (!sameName.Any())
                {
                    //数据库数据验重
                    var stored = query.Where(x => x.CompanyId == dto.CompanyId && x.Name == dto.Name);
                    if (stored.Count() == 0)
                    {
                        //写入 当前提交数据
                        dtos.Add(dto);
                        // dto is the same object just added to dtos, so the CascadeId and
                        // DepartmentId set below are still included in the insert.
                        if (dto.CompanyId != null)
                        {
                            var orgresult = orgQuery.FirstOrDefault(x => x.Id == dto.CompanyId);
                            if (orgresult != null)
                            {
                                dto.CascadeId = orgresult.CascadeId;
                            }
                        }

                        // The department name is matched against child organizations (Pid) of the
                        // company. A match replaces the company CascadeId with the department's
                        // and fills DepartmentId.
                        if(dto.Department != null)
                        {
                            var orgPidQuery = orgQuery.Where(x => x.Pid == dto.CompanyId);
                            if (orgPidQuery.Count() > 0)
                            {
                                var orgresult = orgPidQuery.FirstOrDefault(x => x.Name == dto.Department);
                                if (orgresult != null)
                                {
                                    dto.DepartmentId = orgresult.Id;
                                    dto.CascadeId = orgresult.CascadeId;
                                }
                                else
                                {
                                    // When the company has departments but none has this name, "-"
                                    // is appended to the stored department name and DepartmentId
                                    // stays unset. If the company has no child organizations at
                                    // all, the name is kept as given.
                                    dto.Department += "-";
                                }
                            }
                            
                        }
                    }
                }
            }
            // Only accepted entries are inserted, and the returned count is the number actually
            // inserted, which may be lower than the input count.
            var items = ObjectMapper.Map<List<CreateUpdateSettleStaffDto>, List<SettleStaff>>(dtos);
            await _repository.InsertManyAsync(items);
            var itemDtos = ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(items);
            return new PagedResultDto<SettleStaffDto>(itemDtos.Count(), itemDtos);
        }

        [Authorize("ProjectManagement.SettleStaff.Update")]
        public async Task<PagedResultDto<SettleStaffDto>> PutList(PutListDto input)
        {
            // With Props set, only the named properties are copied. With Props null, the whole DTO
            // is mapped onto the entity.
            string[] changeProps = input.Props;
            List<SettleStaffDto> dtos = input.Dtos;

            var query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var changeList = new List<SettleStaff>();

            if (changeProps != null)
            {
                Type type = typeof(SettleStaff);
                Type dtotype = typeof(SettleStaffDto);
                foreach (SettleStaffDto item in dtos)
                {
                    // Ids that are unknown or outside the caller's cascade scope are skipped and
                    // left out of the result.
                    var select = query.Where(x => x.Id == item.Id).FirstOrDefault();
                    if (select != null)
                    {
                        changeList.Add(select);
                        foreach (string prop in changeProps)
                        {
                            // Property lookup uses reflection with the default case-sensitive
                            // match, so a name missing on either the entity or the DTO is ignored.
                            // SetValue throws if the two property types do not match.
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
                        // A full map overwrites every mapped entity property with the DTO value,
                        // including ones the caller left at defaults.
                        ObjectMapper.Map(dto, change);
                        changeList.Add(change);
                    }

                }

            }
            // The response contains only the entities that were found and changed.
            await _repository.UpdateManyAsync(changeList);
            var itemDtos = ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(changeList);
            return new PagedResultDto<SettleStaffDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// Moves each listed staff member to one company and department. Values in the input DTOs
        /// are overwritten with the parameters first.
        /// </summary>
        [Authorize("ProjectManagement.SettleStaff.Update")]
        public async Task<bool> PutDeptmentInformList(List<SettleStaffDto> input, Guid CompanyId, string CompanyNameShort, Guid DepartmentId, string Department, string CascadeId)
        {
            foreach (SettleStaffDto dto in input)
            {
                dto.CompanyId = CompanyId;
                dto.CompanyNameShort = CompanyNameShort;
                dto.DepartmentId = DepartmentId;
                dto.Department = Department;
                dto.CascadeId = CascadeId;
            }

            // Restricting Props to these five fields makes PutList change only company, department
            // and cascade data, leaving the other DTO fields untouched.
            var putListDto = new PutListDto
            {
                Dtos = input,
                FlagGuid = true,
                Props = new string[] { "CompanyId", "CompanyNameShort", "Department", "DepartmentId", "CascadeId" }
            };

            // The result of PutList is discarded, so true is returned even when none of the ids
            // were visible.
            await PutList(putListDto);


            return true;
        }
        /// <summary>
        /// 根据Id一个个删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize("ProjectManagement.SettleStaff.Delete")]
        public async Task<bool> DeleteList([FromBody] List<SettleStaffDto> input)
        {
            // The DTOs are mapped only to collect their ids. Records outside the caller's scope
            // are left alone, and unlike DeleteAsync there is no check for assignment rows.
            var items = ObjectMapper.Map<List<SettleStaffDto>, List<SettleStaff>>(input);
            var ids = items.Select(x => x.Id).ToList();
            IQueryable<SettleStaff> query = (await _repository.GetQueryableAsync()).Where(x => ids.Contains(x.Id));
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            await _repository.DeleteManyAsync(query);
            return true;
        }

        public class PutListDto
        {
            public List<SettleStaffDto> Dtos { get; set; }
            public string[] Props { get; set; } = null;
            public bool FlagGuid { get; set; } = true;
        }

        #region 指派成员

        [Authorize("ProjectManagement.SettleStaff.Create")]
        public async Task<PagedResultDto<SettleStaffDto>> PostStaffList(List<string> input)
        {
            // Like PostList, the whole table is loaded once for duplicate checks, but here each
            // name is matched only against the one fixed company set below.
            var query = (await _repository.GetQueryableAsync()).ToList();
            var dtos = new List<CreateUpdateSettleStaffDto>();
            foreach (var staffName in input)
            {
                var dto = new CreateUpdateSettleStaffDto();
                dto.Name = staffName;
                // Every submitted name is given the same fixed company id and short name, and no
                // CascadeId or department is derived.
                dto.CompanyId = Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8");
                dto.CompanyNameShort = "测试单位";

                // Duplicates are judged by name alone within this batch; all entries share one
                // company, so this matches the Name plus CompanyId check against stored rows.
                var sameName = dtos.Where(x => x.Name == staffName);
                //本次提交出本次提交数据验重
                if (!sameName.Any())
                {
                    //数据库数据验重
                    var stored = query.Where(x => x.Name == staffName && x.CompanyId == dto.CompanyId);
                    if (stored.Count() == 0) dtos.Add(dto);
                }
            }
            var items = ObjectMapper.Map<List<CreateUpdateSettleStaffDto>, List<SettleStaff>>(dtos);
            await _repository.InsertManyAsync(items);
            var itemDtos = ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(items);
            return new PagedResultDto<SettleStaffDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// 批量更新人员物理层级
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [Authorize("ProjectManagement.SettleStaff.Update")]
        public async Task<bool> PutStaffCascadeId(Guid id)
        {
            // The staff member must be visible under the cascade filter; otherwise the method
            // returns false and no diary row is touched.
            var query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var queryStaffWorkDiary = await _staffWorkDiaryRepository.GetQueryableAsync();  // 员工考勤记录
            var staff = query.FirstOrDefault(x => x.Id == id);
            if (staff == null) return false;
            var staffWorkDiaryList = queryStaffWorkDiary.Where(x => x.StaffId == staff.Id);
            // Each work-diary row of this staff member gets the staff member's current CascadeId,
            // so its cascade scope follows the staff record.
            foreach (var staffWorkDiary in staffWorkDiaryList)
            {
                staffWorkDiary.CascadeId = staff.CascadeId;
            }
            return true;
        }

        [Authorize("ProjectManagement.SettleStaff.Update")]
        public async Task<bool> PutAllStaffCascadeId()
        {
            var query = await _repository.GetQueryableAsync();
            // Iterates every staff record without the cascade filter. Each inner call re-applies
            // the filter, so out-of-scope staff quietly return false, and that result is ignored.
            foreach (var item in query)
            {
                await PutStaffCascadeId(item.Id);
            }
            return true;
        }

        [HttpDelete]
        [Authorize("ProjectManagement.SettleStaff.Delete")]
        public async Task<bool> MergeStaff(Guid staffId, Guid mergeId)
        {
            var query = await _repository.GetQueryableAsync();
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var staff = query.FirstOrDefault(x => x.Id == staffId);
            var merge = query.FirstOrDefault(x => x.Id == mergeId);
            // Both records must be visible and share the same CompanyId; otherwise nothing changes
            // and false is returned.
            if (staff == null || merge == null || staff.CompanyId != merge.CompanyId) return false;
            // 转移项目指派表/项目经理授权表
            var assignmentStaffQuery = await _settleAssignmentStaffsRepository.GetQueryableAsync();
            assignmentStaffQuery = assignmentStaffQuery.Where(x => x.StaffId == mergeId);
            var items = assignmentStaffQuery.ToList();
            foreach (var item in items)
            {
                // mergeId's assignments are given to staffId, so afterwards the merged record has
                // none left.
                item.StaffId = staffId;
            }
            // 先保存转移，删除时按库中数据检查关联业务
            await _settleAssignmentStaffsRepository.UpdateManyAsync(items);

            // 清除员工
            await DeleteAsync(merge.Id);
            return true;
        }
        #endregion
    }
}
