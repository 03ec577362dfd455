/*
 * Adds the batch operations of the project application service. It bulk-creates projects, filling
 * in default or looked-up company and cascade fields and skipping duplicate short names. It
 * bulk-updates projects either field by field through reflection or by full mapping, and reassigns
 * their owning company and department. It reads, imports and replaces the staff linked to a
 * project, and copies a project's CascadeId down to its assignments and assignment staff. Several
 * of these paths narrow the project query with `_commonAppService.FilterByCascadeIds` and the
 * `flagCascadeId` field first, so rows outside that filter are neither found nor changed.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using Microsoft.AspNetCore.Authorization;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.ObjectMapping;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.CommonService.Organizations;
using System.Linq; 
using Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;
using Sylavex.ProjectManagement.SettleAssignments.Dtos;
using Microsoft.AspNetCore.Http;
using Sylavex.ProjectManagement.Commons;

namespace Sylavex.ProjectManagement.SettleProjects
{

    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>,
        ISettleProjectAppService
    {
        [Authorize("ProjectManagement.SettleProject.Create")]
        public async Task<PagedResultDto<SettleProjectDto>> PostList(List<CreateUpdateSettleProjectDto> input)
        {

            // Both queries stay deferred, so each lookup in the loop below runs as its own query
            // against the repository.
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            var orgQuery = await _orgRepository.GetQueryableAsync().ConfigureAwait(false);

            var dtos = new List<CreateUpdateSettleProjectDto>();
            foreach (var dto in input)
            {
                // Deduplicates within the batch by NameShort: only the first input with a given
                // short name is considered, and later ones are dropped without notice.
                var sameName = dtos.Where(x => x.NameShort == dto.NameShort);
                if (!sameName.Any())
                {

                    // A missing BuildCompanyId is checked under the same default company it is
                    // given below, so the duplicate test matches where the row would land.
                    var stored = query.Where(x => x.BuildCompanyId == (dto.BuildCompanyId ?? Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8")) && x.NameShort == dto.NameShort);
                    if (stored.Count() == 0)
                    {
                        // The DTO is added before its fields are filled in; because the list holds
                        // the same reference, the changes below still reach the mapped entity.
                        dtos.Add(dto);

                        if (!dto.BuildCompanyId.HasValue)
                        {
                            dto.BuildCompanyId = Guid.Parse("3a16f674-3709-c4bd-f76f-468d7e9a1ab8");
                            dto.BuildCompanyNameShort = "测试单位";
                        }
                        else
                        {
                            var orgresult = orgQuery.FirstOrDefault(x => x.Id == dto.BuildCompanyId);
                            if (orgresult is not null)
                            {
                                // CascadeId starts as the build company's; if an owner company is
                                // matched below, its CascadeId replaces this one.
                                dto.CascadeId = orgresult.CascadeId;
                            }
                        }

                        if (!dto.ManagementCompanyId.HasValue)
                        {
                            dto.ManagementCompanyId = Guid.Parse("3a0d3498-e34f-a374-651e-3245485f5d41");
                            dto.ManagementCompanyNameShort = "水务局";
                        }
                        if (dto.OwnerCompanyNameShort is not null)
                        {
                            // The owner is looked up only among organizations whose Pid is the
                            // build company. When that company has no children at all, the owner
                            // fields stay exactly as the input gave them.
                            var orgPidQuery = orgQuery.Where(x => x.Pid == dto.BuildCompanyId);
                            if (orgPidQuery.Count() > 0)
                            {
                                var orgresult = orgPidQuery.Where(x => x.Name == dto.OwnerCompanyNameShort).FirstOrDefault();
                                if (orgresult is not null)
                                {
                                    dto.OwnerCompanyId = orgresult.Id;
                                    dto.CascadeId = orgresult.CascadeId;
                                }
                                else
                                {
                                    // When children exist but none has this exact Name,
                                    // OwnerCompanyId stays unset and the name gets a trailing "-".
                                    // For example, "Plant A" becomes "Plant A-".
                                    dto.OwnerCompanyNameShort += "-";
                                }
                            }
                        }
                    }


                }

            }

            var items = ObjectMapper.Map<List<CreateUpdateSettleProjectDto>, List<SettleProject>>(dtos);
            await _repository.InsertManyAsync(items).ConfigureAwait(false);

            var itemDtos = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(items);


            // The total count is the number of rows actually inserted, which can be smaller than
            // the input after duplicates are skipped.
            return new PagedResultDto<SettleProjectDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// Updates existing projects in bulk. When Props is set, only the named properties are
        /// copied; otherwise each DTO is mapped whole onto the stored entity.
        /// </summary>
        [Authorize("ProjectManagement.SettleProject.Update")]
        public async Task<PagedResultDto<SettleProjectDto>> PutList(PutListDto input)
        {
            var changeProps = input.Props;
            var dtos = input.Dtos;
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds<SettleProject>(query, flagCascadeId).ConfigureAwait(false);
            var changeList = new List<SettleProject>();
            if (changeProps is not null)
            {
                var type = typeof(SettleProject);
                var dtotype = typeof(SettleProjectDto);
                foreach (var item in dtos)
                {
                    // FlagGuid picks the match key: Id when true, Number when false. DTOs with no
                    // match, including rows removed by the cascade filter, are skipped.
                    var select = input.FlagGuid ? query.FirstOrDefault(x => x.Id == item.Id) : query.FirstOrDefault(x => x.Number == item.Number);
                    if (select is not null)
                    {
                        foreach (var prop in changeProps)
                        {
                            // A property name is copied only if it exists on both SettleProject
                            // and SettleProjectDto. Unknown names are skipped silently, and the
                            // value is set as returned by the DTO.
                            var propinfo = type.GetProperty(prop);
                            var dtopropinfo = dtotype.GetProperty(prop);
                            if (propinfo is not null && dtopropinfo is not null)
                            {
                                var value = dtopropinfo.GetValue(item);
                                propinfo.SetValue(select, value);
                            }
                        }
                        changeList.Add(select);
                    }
                }
            }
            else
            {
                foreach (var dto in dtos)
                {
                    // Without Props, matching is always by Id, whatever FlagGuid says.
                    var change = query.FirstOrDefault(x => x.Id == dto.Id);
                    if (change is not null)
                    {
                        ObjectMapper.Map(dto, change);
                        changeList.Add(change);
                    }
                }

            }
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleProject>, List<SettleProjectDto>>(changeList);
            // The result lists only the entities that were matched and updated, not every input
            // DTO.
            return new PagedResultDto<SettleProjectDto>(itemDtos.Count(), itemDtos);

        }

        /// <summary>
        /// Moves the given projects to a new build company and owning department. It stamps the
        /// five fields onto each DTO, then lets PutList copy just those fields, so other DTO values
        /// cannot overwrite stored data.
        /// </summary>
        [Authorize("ProjectManagement.SettleProject.Update")]
        public async Task<bool> PutDeptmentInformList(List<SettleProjectDto> input, Guid CompanyId, string CompanyNameShort, Guid DepartmentId, string Department,string CascadeId)
        {

          
            foreach(var dto in input)
            {
                dto.BuildCompanyId = CompanyId;
                dto.BuildCompanyNameShort=CompanyNameShort;
                dto.OwnerCompanyId = DepartmentId;
                dto.OwnerCompanyNameShort = Department;
                dto.CascadeId = CascadeId;
            }

            var putListDto = new PutListDto();
            putListDto.Dtos = input;
            putListDto.FlagGuid = true;
            putListDto.Props = ["BuildCompanyId", "BuildCompanyNameShort", "OwnerCompanyId", "OwnerCompanyNameShort","CascadeId"];
            // The PutList result is discarded; true is returned even when no project matched.
            await PutList(putListDto).ConfigureAwait(false);
            return true;
        }

        [Authorize("ProjectManagement.SettleProject.Delete")]
        private async Task<bool> DeleteList([FromBody] List<SettleProjectDto> input)
        {
            // The DTOs are mapped to entities only to collect their Ids; the rows that get deleted
            // are the ones that also pass the cascade filter.
            var items = ObjectMapper.Map<List<SettleProjectDto>, List<SettleProject>>(input);

            var ids = items.Select(x => x.Id).ToList();
            var query = (await _repository.GetQueryableAsync().ConfigureAwait(false)).Where(x => ids.Contains(x.Id));
            query = await _commonAppService.FilterByCascadeIds<SettleProject>(query, flagCascadeId).ConfigureAwait(false);
            await _repository.DeleteManyAsync(query).ConfigureAwait(false);
            return true;
        }
        /// <summary>
        /// Resolves the project's staff through its ProjectStaff links, one staff lookup per link,
        /// in link order. Links to missing staff are skipped, and duplicate links give duplicate
        /// entries.
        /// </summary>
        public async Task<List<SettleStaffDto>> GetProjectStaffListAsync(Guid id)
        {
            var query = await _projectStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.ProjectId == id);
            var items = query.ToList();
            var staffs = new List<SettleStaff>();
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);
            foreach (var item in items)
            {
                var staff = staffQuery.FirstOrDefault(x => x.Id == item.StaffId);
                if (staff is not null) staffs.Add(staff);
            }

            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(staffs);
        }

        public async Task<List<SettleStaffDto>> GetProjectStaffListByAssignmentStaffAsync(Guid id)
        {
            var assignmentStaffQuery = await _assignmentStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            assignmentStaffQuery = assignmentStaffQuery.Where(x => x.ProjectId == id);
            // Grouping by StaffId returns each staff member once, however many assignment rows
            // they have in the project.
            var groups = assignmentStaffQuery.GroupBy(x => x.StaffId);

            var staffs = new List<SettleStaff>();
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);

            foreach (var group in groups)
            {
                var staff = staffQuery.FirstOrDefault(x => x.Id == group.Key);
                if (staff is not null) staffs.Add(staff);
            }
            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(staffs);
        }

        /// <summary>
        /// Matches pasted staff names to staff of the project's build company. An unparsable
        /// projectId falls back to the same value as the parameter default.
        /// </summary>
        public async Task<List<SettleStaffDto>> GetImportProjectStaffList(string staffNames, string projectId = "3a11f710-34ef-e6d1-5867-66350d1c7c96")
        {
            if (!Guid.TryParse(projectId, out Guid pid)) pid = new Guid("3a11f710-34ef-e6d1-5867-66350d1c7c96");
            //指定若中含有,或者，则按照此分割符分割，否则按照分隔，粘贴（制表符）也就是TAB键的空白分割
            string[] names;
            // Names are neither trimmed nor filtered for empties. For example, "A, B" splits on
            // the comma into "A" and " B", and " B" matches only a staff Name with that leading
            // space.
            if (staffNames.Contains( @",")) names = staffNames.Split(@",");
            else if (staffNames.Contains("，")) names = staffNames.Split("，");
            else names = staffNames.Split('\t');
            var staffs = new List<SettleStaff>();
            
            var staffQuery = await _staffRepository.GetQueryableAsync().ConfigureAwait(false);
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // When the project is not found, no names are looked up and an empty list is returned.
            var project = query.FirstOrDefault(x => x.Id == pid);
            if (project is not null)
                foreach (var name in names)
                {
                    // Matching is by exact Name within the build company, taking the first hit; a
                    // name given twice yields that staff member twice.
                    var staff = staffQuery.FirstOrDefault(x => (x.CompanyId == project.BuildCompanyId) && (x.Name == name));
                    if (staff is not null) staffs.Add(staff);
                }
            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(staffs);
        }

        [Authorize("ProjectManagement.SettleProject.Delete")]
        public async Task DeleteProjectStaffListAsync(Guid id)
        {
            var query = await _projectStaffRepository.GetQueryableAsync().ConfigureAwait(false);
            query = query.Where(x => x.ProjectId == id);
            var items = query.ToList();
            await _projectStaffRepository.DeleteManyAsync(items).ConfigureAwait(false);
        }

        [Authorize("ProjectManagement.SettleProject.Create")]
        public async Task PostProjectStaffListAsync(List<ProjectStaffDto> dtos)
        {
            // An empty list returns early, so existing links are kept rather than cleared.
            if (dtos.Count == 0) return;
            // Only the first DTO's ProjectId has its links cleared. DTOs for any other project add
            // links next to that project's existing ones.
            await DeleteProjectStaffListAsync(dtos.FirstOrDefault().ProjectId).ConfigureAwait(false);
            var items = new List<ProjectStaff>();
            foreach (var dto in dtos)
            {
                items.Add(new ProjectStaff(dto.ProjectId, dto.StaffId));
            }
            await _projectStaffRepository.InsertManyAsync(items).ConfigureAwait(false);
        }

        [Authorize("ProjectManagement.SettleProject.Update")]
        public async Task<bool> PutProjectCascadeId(Guid id)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds<SettleProject>(query, flagCascadeId).ConfigureAwait(false);
            var queryAssignment = await _assignmentRepository.GetQueryableAsync().ConfigureAwait(false);
            var queryAssignmentStaff = await _assignmentStaffRepository.GetQueryableAsync().ConfigureAwait(false);

            var project = query.FirstOrDefault(x => x.Id == id);
            if (project is null) return false;
            var assignmentList = queryAssignment.Where(x => x.ProjectId == project.Id);
            foreach (var assignment in assignmentList)
            {
                assignment.CascadeId = project.CascadeId;
                var assignStaffList = queryAssignmentStaff.Where(x => x.AssignmentId == assignment.Id);
                foreach (var assignStaff in assignStaffList)
                {
                    assignStaff.CascadeId = project.CascadeId;
                }
            }

            return true;
        }

        [Authorize("ProjectManagement.SettleProject.Update")]
        public async Task<bool> PutAllProjectCascadeId()
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);

            // All projects are iterated without the cascade filter, but each call filters again,
            // so projects outside it are skipped and their false result is ignored.
            foreach (var item in query)
            {
                await PutProjectCascadeId(item.Id).ConfigureAwait(false);
            }

            return true;
        }
    }

}
