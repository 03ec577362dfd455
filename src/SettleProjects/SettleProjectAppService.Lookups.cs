/*
 * Looks up settle projects and their staff, with project reads first narrowed through the common
 * service's cascade-id filter using flagCascadeId. GetByProjectId and GetStaffsByNames both depend
 * on that filter, so a project outside it behaves as missing. GetSelectListAsync reuses the paged
 * list and only reshapes its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.Permissions;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Services;
using Volo.Abp.Identity;
using System.Linq.Dynamic.Core;
using Sylavex.ProjectManagement.SettleStaffs.Dtos;
using System.Text.Json;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.CommonService;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleProjects
{
    [Authorize("ProjectManagement.SettleProject")]
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>
            , ISettleProjectAppService
    {
        #region 自定义接口

        public async Task<SettleProjectDto> GetByProjectId(Guid id)
        {
            var queryable = await _repository.GetQueryableAsync();

            queryable = queryable.Where(x => x.Id == id);
            // Applying the filter before the count lets a project that exists but is filtered out
            // return null, the same as an unknown id.
            queryable = await _commonAppService.FilterByCascadeIds<SettleProject>(queryable, flagCascadeId);
            if (queryable.Count() == 0)
            {
                return null;
            }
            else
            {
                // The project is loaded again through the base CRUD read, so the DTO comes from
                // the standard mapping.
                return await base.GetAsync(id);
            }
        }



        public async Task<List<SettleStaffDto>> GetStaffsByNames(string staffNames, string projectId)
        {
            string[] names;
            // The ASCII comma is checked first, then the full-width comma, then tab; "A，B" splits
            // on the full-width comma. Parts are not trimmed, so "A, B" yields " B", which would
            // not match a stored "B".
            if (staffNames.Contains(","))
            {
                names = staffNames.Split(",");
            }
            else if (staffNames.Contains("，"))
            {
                names = staffNames.Split("，");
            }
            else
            {
                names = staffNames.Split("\t");
            }
            if (!Guid.TryParse(projectId, out Guid pid))
                pid = new Guid("3a11f710-34ef-e6d1-5867-66350d1c7c96");
            List<SettleStaff> list = new List<SettleStaff>();
            IQueryable<SettleStaff> query = await _staffRepository.GetQueryableAsync();
            IQueryable<SettleProject> projectQuery = await _repository.GetQueryableAsync();
            projectQuery = await _commonAppService.FilterByCascadeIds<SettleProject>(projectQuery, flagCascadeId);
            SettleProject project = projectQuery.FirstOrDefault(x => x.Id == pid);
            if (project != null)
            {
                foreach (var name in names)
                {
                    // Each name runs its own query and keeps only the first staff match in the
                    // project's build company; unmatched names are skipped, and repeated names add
                    // the same staff again.
                    SettleStaff staff = query.FirstOrDefault(x => x.CompanyId == project.BuildCompanyId && x.Name == name);
                    if (staff != null)
                        list.Add(staff);
                }
            }
            return ObjectMapper.Map<List<SettleStaff>, List<SettleStaffDto>>(list);
        }

        

        public async Task<PagedResultDto<SettleProjectSelectDto>> GetSelectListAsync(GetInputDto input)
        {
            var list = await GetListAsync(input);

            // TotalCount is carried over unchanged, so paging still matches the underlying list.
            var resDto = ObjectMapper.Map<IReadOnlyList<SettleProjectDto>, List<SettleProjectSelectDto>>(list.Items);
            var result = new PagedResultDto<SettleProjectSelectDto>(list.TotalCount, resDto);

            return result;
        }
        #endregion



    }
}
