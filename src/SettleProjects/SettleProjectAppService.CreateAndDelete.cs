/*
 * Creates, deletes and batch-saves settlement project records on top of the generic CRUD service.
 * Create fills CascadeId from the owner company's organization before handing off to the base
 * create. Delete first narrows the record through the cascade filter, then blocks deletion when
 * settlement assignments exist or the project has ended. Batch save maps the DTOs to entities,
 * deletes the matching records that pass the cascade filter, and then inserts every mapped entity.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.CommonService.Organizations;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement.SettleProjects
{
    /// <summary>
    /// 项目结算基本信息表服务实现
    /// </summary>
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>, ISettleProjectAppService
    {
        /// <summary>
        /// 重写新增方法
        /// </summary>
        /// <param name="input"></param>
        public override async Task<SettleProjectDto> CreateAsync(CreateUpdateSettleProjectDto input)
        {
            var orgs = await _orgRepository.GetQueryableAsync();

            // 如果的OwnerCompanyId不为空，根据OwnerCompanyId确定Cascadeid；其他情况下由系统自动赋值
            if (input.OwnerCompanyId.HasValue)
            {
                // If no organization has that id, the CascadeId sent in the input is left as it
                // is.
                var org = orgs.FirstOrDefault(x => x.Id == input.OwnerCompanyId);
                if (org != null)
                {
                    input.CascadeId = org.CascadeId;
                }
            }

            var dto = await base.CreateAsync(input);
            return dto;
        }

        /// <summary>
        /// 重写删除方法
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task DeleteAsync(Guid id)
        {
            // 成本不为0不可以删除
            var queryable = await _repository.GetQueryableAsync();
            queryable = queryable.Where(x => x.Id == id);
            // The cascade filter runs before the count, so a record that exists but falls outside
            // the filtered scope counts as absent.
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);
            // An absent or filtered-out record makes the method return quietly, with no exception
            // and no delete.
            if (queryable.Count() > 0)
            {
                var assignmentQueryable = await _assignmentRepository.GetQueryableAsync();
                assignmentQueryable = assignmentQueryable.Where(x => x.ProjectId == id);
                // Any single assignment whose ProjectId is this id is enough to block deletion.
                if (assignmentQueryable.Count() > 0)
                {
                    throw new Volo.Abp.UserFriendlyException("该项目已存在结算任务不可删除。");
                }

                // 检查是否已结束
                var flag = await _commonAppService.GetProjectSettleStatus(id);
                if (flag)
                {
                    throw new Volo.Abp.UserFriendlyException("该项目已结束不可删除。");
                }
                // 已结束的项目不允许修改和删除
                await _commonAppService.CheckSettleProjectRevise(id);
            }
            else return;
            // This line is reached only when every check above has passed without throwing.
            await base.DeleteAsync(id);
        }

        /// <summary>
        /// 批量新增或修改结算基本信息表数据
        /// </summary>
        /// <param name="input">请求参数列表</param>
        public async Task<bool> BatchSaveAsync(List<SettleProjectDto> input)
        {
            var list = ObjectMapper.Map<List<SettleProjectDto>, List<SettleProject>>(input);
            var queryable = await _repository.GetQueryableAsync();
            queryable = await _commonAppService.FilterByCascadeIds(queryable, flagCascadeId);
            // 只替换提交中已有的项目，其余项目保留
            var ids = list.Select(x => x.Id).ToList();
            // For example, with stored A and B and input A and C, A is deleted, then A and C are
            // inserted, and B is kept.
            queryable = queryable.Where(x => ids.Contains(x.Id));
            await _repository.DeleteManyAsync(queryable);
            await _repository.InsertManyAsync(list);

            // The method returns true whenever neither repository call throws.
            return true;
        }

        private class SelectTypesDto
        {
            public Guid? BuildCompanyId { get; set; }
            public string DepartmentId { get; set; }
            public string SettlementStatus { get; set; }
        }

        /// <summary>
        /// Props defaults to null and FlagGuid defaults to true when not set.
        /// </summary>
        public class PutListDto
        {
            public List<SettleProjectDto> Dtos { get; set; }
            public string[] Props { get; set; } = null;

            public bool FlagGuid { get; set; } = true;
        }
    }
}
