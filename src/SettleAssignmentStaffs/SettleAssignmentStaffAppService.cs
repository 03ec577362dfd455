/*
 * Manages staff rows of settlement assignments. On top of the inherited CRUD endpoints it adds
 * batch update and delete, a backfill of missing staff IDs by name, and several queries that fold
 * each staff member's LogAssignment values across projects, assignments and months. Batch writes
 * first narrow the repository query with CommonAppService.FilterByCascadeIds, then consult
 * CommonAppService.GetProjectSettleStatus and refuse or skip records whose project reports true.
 * The read queries use the repository queryable without that filtering and combine values with
 * SylavexClassLibrary.BitLogicOr and, for conflicts, BitLogicAnd. The helper repositories supply
 * staff names, project members, project dates and assignment details.
 */
using Sylavex.ProjectManagement.Commons;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Dynamic.Core.Tokenizer;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;
using static System.Linq.Dynamic.Core.DynamicQueryableExtensions;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Microsoft.AspNetCore.Http;
using AutoMapper.Internal.Mappers;
using Sylavex.ClassLibrary;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ProjectManagement;
using Sylavex.ProjectManagement.Permissions;
using System.Linq.Expressions;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs
{
    /// <summary>
    /// 结算项目|立项实例-人员
    /// </summary>
    public partial class SettleAssignmentStaffAppService : CrudAppService<SettleAssignmentStaff, SettleAssignmentStaffDto, Guid, GetInputDto, CreateUpdateSettleAssignmentStaffDto, CreateUpdateSettleAssignmentStaffDto>, ISettleAssignmentStaffAppService
    {
        /// <summary>
        /// Reading a single record and listing both require the Default permission, while create,
        /// update and delete each require their own permission.
        /// </summary>
        protected override string GetPolicyName { get; set; } = ProjectManagementPermissions.SettleAssignmentStaff.Default;
        protected override string GetListPolicyName { get; set; } = ProjectManagementPermissions.SettleAssignmentStaff.Default;
        protected override string CreatePolicyName { get; set; } = ProjectManagementPermissions.SettleAssignmentStaff.Create;
        protected override string UpdatePolicyName { get; set; } = ProjectManagementPermissions.SettleAssignmentStaff.Update;
        protected override string DeletePolicyName { get; set; } = ProjectManagementPermissions.SettleAssignmentStaff.Delete;

        private readonly IRepository<SettleAssignmentStaff, Guid> _repository;
        private readonly IRepository<SettleStaff> _staffRepository;
        private readonly IRepository<ProjectStaff> _projectStaffRepository;
        private readonly IRepository<SettleProject> _settleProjectRepository;
        private readonly IRepository<SettleAssignment> _assignmentRepository;
        private CommonAppService _commonAppService;

        private bool flagCascadeId = true;  // 是否 级联过滤

        public SettleAssignmentStaffAppService(
            CommonAppService commonAppService,
            IRepository<SettleStaff> staffRepository,
            IRepository<ProjectStaff> projectStaffRepository,
            IRepository<SettleProject> settleProjectRepository,
            IRepository<SettleAssignment> assignmentRepository,
            IRepository<SettleAssignmentStaff, Guid> repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _staffRepository = staffRepository;
            _projectStaffRepository = projectStaffRepository;
            _settleProjectRepository = settleProjectRepository;
            _assignmentRepository = assignmentRepository;
        }

        //筛选器
        private static IQueryable<SettleAssignmentStaff> FilterByInputFilter(IQueryable<SettleAssignmentStaff> query, string inputFilter)
        {
            // A null, empty or whitespace filter leaves the query untouched; otherwise
            // LambdaExpressionBuilder builds one predicate over the StaffId, StaffName and Duty
            // properties from the filter text.
            if (string.IsNullOrWhiteSpace(inputFilter)) return query;
            string[] args = { "StaffId", "StaffName", "Duty" };
            Expression<Func<SettleAssignmentStaff, bool>> expression = LambdaExpressionBuilder.GetCommonFilterExpression<SettleAssignmentStaff>(args, inputFilter);
            query = query.Where(expression);
            return query;
        }

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <returns></returns>
        ///
        [Authorize(ProjectManagementPermissions.SettleAssignmentStaff.Update)]
        public async Task<PagedResultDto<SettleAssignmentStaffDto>> PutList(PutListDto input)
        {
            // When Props is present, it names the properties to copy from each DTO; when it is
            // null, each DTO is mapped onto its entity wholesale with ObjectMapper.
            var changeProps = input.Props;
            var dtos = input.Dtos;
            var changeList = new List<SettleAssignmentStaff>();

            // This filtered query is reused for every per-DTO lookup below, so each lookup runs
            // its own query.
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            //数据权限过滤
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            
            //判断是否已结算或归档
            bool flagSettle = await _commonAppService.GetProjectSettleStatus(dtos.FirstOrDefault()?.ProjectId).ConfigureAwait(false);
            // Only the first DTO's ProjectId is checked for the whole batch; if it reports
            // settled, the method returns null and updates nothing. An empty Dtos list passes a
            // null ProjectId here.
            if (flagSettle)
                return null;

            if (changeProps != null)
            {
                var type = typeof(SettleAssignmentStaff);
                var dtotype = typeof(SettleAssignmentStaffDto);
                foreach (var item in dtos)
                {
                    // IDs that don't exist or fall outside the filtered query are skipped silently
                    // and leave no entry in the result.
                    var select = query.FirstOrDefault(x => x.Id == item.Id);
                    // A record whose own stored project reports settled is skipped individually,
                    // which covers batches that mix records from several projects.
                    if (select != null && await _commonAppService.GetProjectSettleStatus(select.ProjectId).ConfigureAwait(false)) continue;
                    if (select != null)
                    {
                        changeList.Add(select);
                        foreach (var prop in changeProps)
                        {
                            // Properties are matched by exact name on both types, and a name
                            // missing on either side is ignored; PropertyInfo.SetValue throws if
                            // the DTO value's type can't be assigned to the entity property.
                            var propinfo = type.GetProperty(prop);
                            var dtopropinfo = dtotype.GetProperty(prop);
                            if (propinfo != null && dtopropinfo != null)
                            {
                                var value = dtopropinfo.GetValue(item);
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
                    var change = query.FirstOrDefault(x => x.Id == dto.Id);
                    if (change != null && await _commonAppService.GetProjectSettleStatus(change.ProjectId).ConfigureAwait(false)) continue;
                    if (change != null)
                    { 
                        // Copies every mapped DTO field onto the loaded entity, not only a chosen
                        // subset as in the branch above.
                        ObjectMapper.Map(dto, change);
                        changeList.Add(change);
                    }
                }
            }
            // Only entities that were found and not skipped are written, so the returned
            // TotalCount counts updated rows rather than submitted DTOs.
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(changeList);
            return new PagedResultDto<SettleAssignmentStaffDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [Authorize(ProjectManagementPermissions.SettleAssignmentStaff.Delete)]
        public async Task<bool> DeleteList([FromBody]List<SettleAssignmentStaffDto> input)
        {
            // Only Id is read from each DTO; its other fields are ignored.
            var ids = input.Select(x => x.Id).ToList();
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            //数据权限过滤
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
            // IDs that are not visible through the filtered query are dropped without error.
            var items = query.Where(x => ids.Contains(x.Id)).ToList();

            // Deletion is all-or-nothing: a single record in a settled project makes the method
            // return false before anything is deleted.
            foreach (var item in items)
            {
                bool flagSettle = await _commonAppService.GetProjectSettleStatus(item.ProjectId).ConfigureAwait(false);
                if (flagSettle)
                    return false;
            }
            
            await _repository.DeleteManyAsync(items).ConfigureAwait(false);
            // Returns true even when no IDs matched and nothing was deleted.
            return true;
        }

        /// <summary>
        /// 根据立项ID批量删除
        /// </summary>
        /// <param name="AssignmentId"></param>
        /// <returns></returns>
        [Authorize(ProjectManagementPermissions.SettleAssignmentStaff.Delete)]
        public async Task<bool> DeleteListByAssignmentId(Guid AssignmentId)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId).ConfigureAwait(false);
           
            // This stays an IQueryable, so it is evaluated once for the status check and again
            // when DeleteManyAsync enumerates it.
            var items = query.Where(x => x.AssignmentId==AssignmentId);
            
            // Only the first matching record's project is checked; when the assignment has no
            // visible records, a null ProjectId is passed.
            bool flagSettle = await _commonAppService.GetProjectSettleStatus(items.FirstOrDefault()?.ProjectId).ConfigureAwait(false);
            if (flagSettle)
                return false;

            await _repository.DeleteManyAsync(items).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// 获取立项人员中不存储StaffId的姓名
        /// </summary>
        /// <returns></returns>
        public async Task<List<string>> GetStaffNoIdAsync()
        {
            // Reads every record whose StaffId is null, without the cascade filter.
            var items = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.StaffId == null).ToList();

            // Grouping by name lets one staff lookup serve every record that shares that name.
            var staffGroup = items.GroupBy(x => x.StaffName);
            // Loads the whole staff table so that each name can be matched in memory.
            var staffList = (await _staffRepository.GetQueryableAsync().ConfigureAwait(false)).ToList();
            var nameList = new List<string>();
            foreach (var nameGroup in staffGroup)
            {
                // Every distinct name is returned, whether or not a staff member matches it; a
                // null StaffName yields a null entry.
                nameList.Add(nameGroup.Key);
                // The first staff member with exactly this Name wins, and unmatched names leave
                // their records unchanged; the IDs are set on the loaded entities, and the method
                // issues no repository update itself.
                var staff = staffList.FirstOrDefault(x => x.Name == nameGroup.Key);
                if (staff == null) continue;
                foreach (var assignStaff in nameGroup)
                    assignStaff.StaffId = staff.Id;
            }

            return nameList;
        }

        /// <summary>
        /// 返回整个人员当月在其它项目中工作情况
        /// </summary>
        /// <param name="staffId"></param>
        /// <param name="projectId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public async Task<int> GetStaffWork(Guid staffId, Guid projectId, int year, int month)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // Excludes projectId itself, so the result reflects the staff member's work in all
            // other projects for that year and month.
            var assignStaffList = query.Where(x => x.StaffId == staffId && x.ProjectId != projectId && x.Year == year && x.Month == month);
            // Starts at 0 and stays 0 when nothing matches; otherwise each record's LogAssignment
            // is folded in with BitLogicOr.
            var result = 0;
            if (assignStaffList.Any())
            {
                
                foreach (var assignStaff in assignStaffList)
                {
                    //结算项目中工作情况
                    result = SylavexClassLibrary.BitLogicOr(result, assignStaff.LogAssignment);

                }
            }
            return result;
        }

        /// <summary>
        /// 根据项目ID获取其它参与人员当月在其它项目中工作情况
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public async Task<List<SettleAssignmentStaffDto>> GetOtherLogWorkByProject(Guid projectId,int year,int month)
        {
            var projectStaffQuery = await _projectStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            projectStaffQuery = projectStaffQuery.Where(x => x.ProjectId == projectId);
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);
            
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            
            var dtos = new List<SettleAssignmentStaffDto>();
            // One DTO is built per member of the project, added even when the staff record or any
            // other-project work is missing.
            foreach (var projectStaff in projectStaffQuery)
            {
                var dto = new SettleAssignmentStaffDto
                {
                    StaffId = projectStaff.StaffId,
                    Year = year,
                    Month = month
                };
                dtos.Add(dto);
                // StaffName stays unset when no SettleStaff has this ID.
                var staff = staffQuery.FirstOrDefault(x => x.Id == dto.StaffId);
                if (staff != null)
                    dto.StaffName = staff.Name;
                
                // Applies the same other-project, year and month filter as GetStaffWork, per
                // member; LogAssignment remains 0 for members with no such records.
                var assignStaffList = query.Where(x => x.StaffId == dto.StaffId && x.ProjectId != projectId && x.Year == year && x.Month == month);
                dto.LogAssignment = 0;
                if (assignStaffList.Any())
                {
                    
                    foreach (var assignStaff in assignStaffList)
                    {
                        
                        //结算项目中工作情况
                        dto.LogAssignment = SylavexClassLibrary.BitLogicOr(dto.LogAssignment, assignStaff.LogAssignment);
                    }
                    
                }
            }

            return dtos;

        }

        /// <summary>
        /// 根据项目ID获取其它参与人员当月在其它项目中工作情况
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="flagContainProject"></param>
        /// <returns></returns>
        public async Task<List<SettleAssignmentStaffDto>> GetOtherPeriodLogWorkByProject(Guid projectId,DateTime? startDate=null,DateTime? endDate = null,bool flagContainProject=true)
        {
            var projectStaffQuery = await _projectStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            projectStaffQuery = projectStaffQuery.Where(x => x.ProjectId == projectId);
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);

            // Missing bounds default to the project's DateApproval and DateFinish, while explicit
            // arguments take precedence; if the project isn't found, a missing bound stays null,
            // and the comparisons below need both bounds.
            if (startDate == null || endDate == null)
            {
                var project = (await _settleProjectRepository.GetQueryableAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Id == projectId);
                if (project != null)
                {
                    if (startDate == null)
                        startDate=project.DateApproval;
                    if (endDate == null)
                        endDate=project.DateFinish;
                }
            }

            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // When flagContainProject is true, the project's own records count as well; when
            // false, only other projects' records are kept.
            if (!flagContainProject)
                query = query.Where(x => x.ProjectId != projectId);

            // Records carry only Year and Month, so both bounds are truncated to day 1 of their
            // month: a start on day 17 still includes that whole month, and an end on day 3 still
            // includes its whole month.
            query = query.Where(x => new DateTime(x.Year, x.Month, 1) >= new DateTime(((DateTime)startDate).Year, ((DateTime)startDate).Month, 1));
            query = query.Where(x => new DateTime(x.Year, x.Month, 1) <= new DateTime(((DateTime)endDate).Year, ((DateTime)endDate).Month, 1));

            var dtos = new List<SettleAssignmentStaffDto>();
            foreach (var projectStaff in projectStaffQuery)
            {
                // StaffName is null in the DTOs when the staff record is missing.
                var staff = staffQuery.FirstOrDefault(x => x.Id == projectStaff.StaffId);

                // Members with no records in the range produce no DTO at all, unlike
                // GetOtherLogWorkByProject.
                var assignmentStaffs = query.Where(x => x.StaffId == projectStaff.StaffId);
                // Grouping by year and then by month yields one DTO per staff member and month
                // with records, its LogAssignment folded over all matching records of that month
                // across projects.
                var yearGroup = assignmentStaffs.GroupBy(x => x.Year);
                foreach (var year in yearGroup)
                {
                    var monthGroup = year.GroupBy(x => x.Month);
                    foreach (var month in monthGroup)
                    {
                        var dto = new SettleAssignmentStaffDto
                        {
                            StaffId = projectStaff.StaffId,
                            StaffName = staff?.Name,
                            Year = year.Key,
                            Month = month.Key
                        };

                        dto.LogAssignment = 0;
                        dtos.Add(dto);
                        if (month.Any())
                        {
                            foreach (var assignStaff in month)
                            {
                                //结算项目中工作情况
                                dto.LogAssignment = SylavexClassLibrary.BitLogicOr(dto.LogAssignment, assignStaff.LogAssignment);
                            }
                        }
                    }
                }
            }

            return dtos;
        }

        /// <summary>
        /// 根据项目ID和立项ID获取其它参与人员当月在其它项目中工作情况
        /// </summary>
        /// <param name="projectId"></param>
        /// <param name="assignmentId"></param>
        /// <param name="flagInProject"></param>
        /// <returns></returns>
        public async Task<List<SettleAssignmentStaffDto>> GetConflictLogWorkByProject(Guid projectId, Guid assignmentId,bool flagInProject=false)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // Selects the assignment's own records by AssignmentId alone; projectId only shapes
            // the comparison set.
            var queryAssign = query.Where(x => x.AssignmentId == assignmentId);
            
            var queryOther = query.Where(x => x.ProjectId != projectId);
            // By default the comparison set is other projects; with flagInProject it is the other
            // assignments of the same project. This replaces the filter above rather than
            // narrowing it.
            if (flagInProject)
                queryOther = query.Where(x => x.ProjectId == projectId&&x.AssignmentId!= assignmentId);

            var dtos = new List<SettleAssignmentStaffDto>();
            foreach (var item in queryAssign)
            {
                var dto = new SettleAssignmentStaffDto
                {
                    StaffId = item.StaffId,
                    StaffName = item.StaffName,
                    Year = item.Year,
                    Month = item.Month,
                    LogAssignment = item.LogAssignment
                };
                dtos.Add(dto);
                // Comparison records for the same staff member, year and month as the current
                // record.
                var otherAssignStaffList = queryOther.Where(x =>x.StaffId == dto.StaffId && x.Year == dto.Year && x.Month == dto.Month);
                int resultMonth = 0;
                if (otherAssignStaffList.Any())
                {
                    
                    foreach (var assignStaff in otherAssignStaffList)
                    {
                        //结算项目中工作情况
                        resultMonth = SylavexClassLibrary.BitLogicOr(resultMonth, assignStaff.LogAssignment);

                    }
                }
                
                // LogStaffMonth is BitLogicAnd of this record's LogAssignment with the OR of the
                // comparison records; with no comparison records, resultMonth is 0.
                dto.LogStaffMonth = SylavexClassLibrary.BitLogicAnd(dto.LogAssignment, resultMonth);
                // Also written onto the queried entity; no update call follows in this method.
                item.LogStaffMonth = dto.LogStaffMonth;
            }

            var resultDtos = new List<SettleAssignmentStaffDto>();
            foreach(var dto in dtos)
            {
                // Only records with a positive LogStaffMonth are returned, so an empty list means
                // no record had one.
                if (dto.LogStaffMonth > 0)
                    resultDtos.Add(dto);
            }
            return resultDtos;
        }
        
        /// <summary>
        /// 根据人员ID，年、月获取相应工作日志情况
        /// </summary>
        /// <param name="staffId"></param>
        /// <param name="year"></param>
        /// <param name="month"></param>
        /// <returns></returns>
        public async Task<List<SettleAssignmentStaffDto>> GetStaffLogWork(Guid staffId, int year, int month,bool flagMonth=true)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.StaffId == staffId && x.Year == year);
            // When flagMonth is false, the month argument is ignored and the whole year is
            // returned.
            if (flagMonth)
                query = query.Where(x => x.Month == month);

            var assignmentQuery = await _assignmentRepository.GetQueryableAsync().ConfigureAwait(false);

            // Unlike the batch methods, no cascade filter is applied here.
            var dtos = ObjectMapper.Map<List<SettleAssignmentStaff>, List<SettleAssignmentStaffDto>>(query.ToList());
            foreach(var dto in dtos)
            {
                // One lookup runs per DTO; when the assignment is missing, AssignmentName,
                // AssignmentNumber and ProjectNameShort stay unset.
                var assignment = assignmentQuery.FirstOrDefault(x => x.Id == dto.AssignmentId);
                if (assignment!=null)
                {
                    dto.AssignmentName = assignment.Name;
                    dto.AssignmentNumber = assignment.Number;
                    dto.ProjectNameShort = assignment.ProjectNameShort;
                }
            }

            return dtos;
        }
    }
}
