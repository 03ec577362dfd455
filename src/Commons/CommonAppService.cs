/*
 * Narrows queries to records under the current user's organizations unless the user holds the
 * "admin" role, and blocks changes to settled projects. The user is found by email. From that
 * user, FilterByCascadeIds reads the roles and then follows user-organization links to each
 * organization's cascade id. GetProjectSettleStatus feeds CheckSettleProjectRevise, which throws
 * for settled projects. The other members return a fixed sample value or pass an upload to a
 * shared library call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Sylavex.ClassLibrary;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.ProjectManagement.Commons.Dtos;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.commons;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;

namespace Sylavex.ProjectManagement.Commons;

public class CommonAppService : ProjectManagementAppService, ICommonAppService
{
    /// <summary>
    /// Read only for the cascade ids of organizations the current user belongs to.
    /// </summary>
    private readonly IRepository<Organization, Guid> _orgRepository;
    /// <summary>
    /// Links users to organizations; queried by user id to collect organization ids.
    /// </summary>
    private readonly IRepository<UserOrganization> _userOrgsRepository;
    /// <summary>
    /// Used only to look up a project's FlagSettlement by id.
    /// </summary>
    private IRepository<SettleProject> _settleProjectRepository;

    /// <summary> 用户管理 </summary>
    protected IdentityUserManager UserManager { get; }
    public CommonAppService(IdentityUserManager userManager,
        IRepository<Organization, Guid> orgRepository,
        IRepository<SettleProject> settleProjectRepository,
        IRepository<UserOrganization> userOrgsRepository)
    {
        UserManager = userManager;
        _orgRepository = orgRepository;
        _userOrgsRepository = userOrgsRepository;
        _settleProjectRepository = settleProjectRepository;

    }

    public Task<CommonDto> GetSampleAsync()
    {
        return Task.FromResult(
            new CommonDto
            {
                Value = 42
            }
        );
    }

    /// <summary>
    /// Same fixed result as GetSampleAsync, but only for authenticated callers.
    /// </summary>
    [Authorize]
    public Task<CommonDto> GetAuthorizedAsync()
    {
        return Task.FromResult(
            new CommonDto
            {
                Value = 42
            }
        );
    }


    public string ExportFromUpload(string modelName, IFormFile file)
    {
        // The module name "ProjectManagement" is passed fixed; the model name and file come from
        // the caller unchanged.
        string path = SylavexClassLibrary.ExportFromUpload("ProjectManagement", modelName, file);
        return path;
    }


    /// <summary>
    /// 获取当前登录人机构所有节点
    /// </summary>
    private async Task<List<string>> GetCurrentUserCascadeIds()
    {
        var currentUser = await UserManager.FindByEmailAsync(CurrentUser.Email).ConfigureAwait(false);
        var orgIds = (await _userOrgsRepository.GetQueryableAsync().ConfigureAwait(false)).Where(x => x.UserId == currentUser.Id).Select(x => x.OrganizationId).ToList();

        // Dynamic LINQ string filter: @0 binds to the orgIds list, so this keeps organizations
        // whose Id is in that list. With no memberships it yields an empty list.
        var cascadedIds = (await _orgRepository.GetQueryableAsync().ConfigureAwait(false)).Where("it.Id in @0 ", orgIds).Select(x => x.CascadeId).ToList();

        cascadedIds ??= [".x."];
        return cascadedIds;
    }
    /// <summary>
    /// 获取当前登录人角色信息
    /// </summary>
    private async Task<IList<string>> GetCurrentUserRoles()
    {
        var currentUser = await UserManager.FindByEmailAsync(CurrentUser.Email).ConfigureAwait(false);
        var currentRoles = await UserManager.GetRolesAsync(currentUser).ConfigureAwait(false);
        return currentRoles;

    }


    /// <summary>
    /// 按照节点代码过滤
    /// </summary>
    public async Task<IQueryable<T>> FilterByCascadeIds<T>(
        IQueryable<T> query,
        bool flagCascadeId = true)
        where T : ICascadedId
    {
        var currentRoles = await GetCurrentUserRoles().ConfigureAwait(false);
        // Exact, case-sensitive match on "admin"; any other role name leaves the cascade filter
        // on.
        var adminRoles = currentRoles.Where(x => x.Equals("admin"));
        if (adminRoles.Count() > 0)
            flagCascadeId = false;
        if (flagCascadeId)
        {
            var currentUserCascadeIds = await GetCurrentUserCascadeIds().ConfigureAwait(false);

            // Substring match: a row with CascadeId ".1.2.5." passes for a user cascade id
            // ".1.2.", giving descendants as well. With an empty id list, or a blank CascadeId on
            // a row, the row is excluded.
            query = query.Where(x =>
                    currentUserCascadeIds.Any(cascadeId =>
                        !string.IsNullOrWhiteSpace(x.CascadeId) && x.CascadeId.Contains(cascadeId))
            );
        }

        return query;

    }

    /// <summary>
    /// 获取项目结算状态
    /// </summary>
    public async Task<bool> GetProjectSettleStatus(Guid? id)
    {
        // A missing id or project is not settled.
        var project = await _settleProjectRepository.FirstOrDefaultAsync(x => x.Id == id).ConfigureAwait(false);
        if (project != null && project.FlagSettlement)
            return true;
        return false;
    }

    /// <summary>
    /// 检查项目是否可修改：已结算的项目不可修改和删除
    /// </summary>
    public async Task CheckSettleProjectRevise(Guid id)
    {
        // Settled projects raise a user-facing error, so callers must await this before editing or
        // deleting.
        if (await GetProjectSettleStatus(id).ConfigureAwait(false))
            throw new Volo.Abp.UserFriendlyException("该项目已结算不可修改。");
    }
}
