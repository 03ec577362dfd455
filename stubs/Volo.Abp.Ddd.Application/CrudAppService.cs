// Stand-in for ABP's Volo.Abp.Application.Services.CrudAppService (Volo.Abp.Ddd.Application, not
// served): get, paged list, create, update and delete of one entity, each checking its policy name
// through ASP.NET Core authorization.
using System.Linq.Dynamic.Core;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;

namespace Volo.Abp.Application.Services;

public abstract class CrudAppService<TEntity, TEntityDto, TKey, TGetListInput, TCreateInput, TUpdateInput>(IRepository<TEntity, TKey> repository)
    : ApplicationService
    where TEntity : Entity<TKey>
{
    protected IRepository<TEntity, TKey> Repository { get; } = repository;

    protected virtual string GetPolicyName { get; set; }
    protected virtual string GetListPolicyName { get; set; }
    protected virtual string CreatePolicyName { get; set; }
    protected virtual string UpdatePolicyName { get; set; }
    protected virtual string DeletePolicyName { get; set; }

    public virtual async Task<TEntityDto> GetAsync(TKey id)
    {
        await CheckPolicyAsync(GetPolicyName);
        var entity = await Repository.GetAsync(id);
        return ObjectMapper.Map<TEntity, TEntityDto>(entity);
    }

    public virtual async Task<PagedResultDto<TEntityDto>> GetListAsync(TGetListInput input)
    {
        await CheckPolicyAsync(GetListPolicyName);
        var query = await Repository.GetQueryableAsync();
        var totalCount = query.Count();

        // Only input that is a PagedAndSortedResultRequestDto is sorted by its Sorting and paged;
        // ABP goes by the ISortedResultRequest, IPagedResultRequest and ILimitedResultRequest
        // interfaces instead, so other input types would still be sorted, paged or limited there.
        var request = input as PagedAndSortedResultRequestDto;
        query = query.OrderBy(string.IsNullOrWhiteSpace(request?.Sorting) ? "Id DESC" : request.Sorting);
        if (request != null)
        {
            query = query.Skip(request.SkipCount).Take(request.MaxResultCount);
        }

        var items = ObjectMapper.Map<List<TEntity>, List<TEntityDto>>(query.ToList());
        return new PagedResultDto<TEntityDto>(totalCount, items);
    }

    public virtual async Task<TEntityDto> CreateAsync(TCreateInput input)
    {
        await CheckPolicyAsync(CreatePolicyName);
        var entity = ObjectMapper.Map<TCreateInput, TEntity>(input);
        await Repository.InsertAsync(entity);
        return ObjectMapper.Map<TEntity, TEntityDto>(entity);
    }

    public virtual async Task<TEntityDto> UpdateAsync(TKey id, TUpdateInput input)
    {
        await CheckPolicyAsync(UpdatePolicyName);
        var entity = await Repository.GetAsync(id);
        ObjectMapper.Map(input, entity);
        await Repository.UpdateAsync(entity);
        return ObjectMapper.Map<TEntity, TEntityDto>(entity);
    }

    public virtual async Task DeleteAsync(TKey id)
    {
        await CheckPolicyAsync(DeletePolicyName);
        await Repository.DeleteAsync(id);
    }

    protected virtual async Task CheckPolicyAsync(string policyName)
    {
        if (string.IsNullOrEmpty(policyName)) return;
        var user = LazyServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext?.User;
        var result = await LazyServiceProvider.GetRequiredService<IAuthorizationService>().AuthorizeAsync(user, policyName);
        if (!result.Succeeded)
        {
            throw new AbpAuthorizationException($"Authorization failed! Given policy has not granted: {policyName}");
        }
    }
}
