/*
 * Exposes create, read, update and delete operations for SettleCompany records through ABP's
 * CrudAppService, with a separate permission name for each kind of operation. GetListAsync,
 * PutList and DeleteList each start from the repository's queryable and pass it through
 * _commonAppService.FilterByCascadeIds with flagCascadeId before anything else, so only rows that
 * come out of that call can be listed, changed or removed. GetListAsync then applies a text filter
 * over Number and Name, a default "Number DESC" sort, and paging. The select and table variants
 * reuse GetListAsync and only remap its items. PostList inserts mapped DTOs, and PutList updates
 * either the named properties by reflection or whole entities through the object mapper.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

using Microsoft.AspNetCore.Authorization;

using System.Linq.Expressions;
using System.Linq.Dynamic.Core;
using Volo.Abp.Users;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using System.Text.Json;
using System.Runtime.CompilerServices;
using Sylavex.ProjectManagement.Commons;
using Sylavex.ClassLibrary;
using Sylavex.ProjectManagement.SettleCompanys.Dtos;
using Volo.Abp.ObjectMapping;
#endregion
namespace Sylavex.ProjectManagement.SettleCompanys
{
    /// <summary>
    /// 往来单位信息服务实现
    /// </summary>
    [Authorize("ProjectManagement.SettleCompany")]
    public class SettleCompanyAppService 
        : CrudAppService<
            SettleCompany,
            SettleCompanyDto,
            Guid,
            GetInputDto,
            CreateUpdateSettleCompanyDto,
            CreateUpdateSettleCompanyDto>,
        ISettleCompanyAppService
    {
        /// <summary>
        /// The same repository is also handed to the base class, so the inherited CRUD methods and
        /// the methods here work on one store.
        /// </summary>
        private readonly ISettleCompanyRepository _repository;
        private ICurrentUser _currentUser;
        private readonly IRepository<Organization,Guid> _orgRepository;
        private readonly IRepository<UserOrganization> _userOrgsRepository;
        
        private CommonAppService _commonAppService;
        /// <summary>
        /// These names replace the base class's permission checks for the inherited operations,
        /// while the class-level Authorize still requires the base permission for every method.
        /// </summary>
        protected override string GetPolicyName { get; set; } = "ProjectManagement.SettleCompany";
        protected override string GetListPolicyName { get; set; } = "ProjectManagement.SettleCompany";
        protected override string CreatePolicyName { get; set; } = "ProjectManagement.SettleCompany.Create";
        protected override string UpdatePolicyName { get; set; } = "ProjectManagement.SettleCompany.Update";
        protected override string DeletePolicyName { get; set; } = "ProjectManagement.SettleCompany.Delete";
        /// <summary>
        /// Passed to FilterByCascadeIds in every query here and never reassigned in this class, so
        /// each call passes true.
        /// </summary>
        private bool flagCascadeId = true; //判断是否需要级联Id
        #region  //基础方法

        //构造参数：repository:资料库
        public SettleCompanyAppService(
            ICurrentUser currentUser,
            IRepository<Organization,Guid> orgRepository,
            CommonAppService commonAppService,
            IRepository<UserOrganization>  userOrgsRepository,
            ISettleCompanyRepository repository) : base(repository)
        {
            _repository = repository;
            _commonAppService = commonAppService;
            _currentUser = currentUser;
            _orgRepository = orgRepository;
            _userOrgsRepository = userOrgsRepository;
        }
        /// <summary>
        /// 获取列表页方法
        /// </summary>
        /// <param name="input">页面入参数:搜索值及分页</param>
        /// <returns>列表DTO</returns>
        public async override Task<PagedResultDto<SettleCompanyDto>> GetListAsync(GetInputDto input)
        {
            // The steps run in this order: cascade filter, text filter, sort, count, then page.
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds<SettleCompany>(query,flagCascadeId)
                .ConfigureAwait(false);
            query = FilterByInputFilter(query,input.Filter);
            // The sort string is parsed by System.Linq.Dynamic.Core, so it must name SettleCompany
            // properties, for example "Name ASC". When it is blank it becomes "Number DESC", and
            // that value is written back onto input.
            if (input.Sorting.IsNullOrWhiteSpace()) input.Sorting = "Number DESC"; //no sort then defult sort
            query = query.OrderBy(input.Sorting);

            // The count is taken after filtering but before Skip and Take, so TotalCount is the
            // full number of matches. For example, 45 matches with SkipCount 20 and MaxResultCount
            // 10 give TotalCount 45 and rows 21 to 30.
            int totalCount = query.Count();
            var items = query.Skip(input.SkipCount).Take(input.MaxResultCount).ToList();
            var itemDtos = ObjectMapper.Map<List<SettleCompany>, List<SettleCompanyDto>>(items);
            PagedResultDto<SettleCompanyDto> results = new PagedResultDto<SettleCompanyDto>(totalCount, itemDtos);

            return results;
        }

        /// <summary>
        /// 获取下拉列表专用内部调用
        /// </summary>
        /// <param name="input"></param>
        public async Task<PagedResultDto<SettleCompanySelectDto>> GetListSelectAsync(GetInputDto input)
        {
            // Paging, filter and sort all come from GetListAsync and TotalCount is copied
            // unchanged, so only the shape of each item differs.
            var result = await GetListAsync(input).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleCompanyDto>,
                List<SettleCompanySelectDto>>(result.Items.ToList());
            // 创建下拉专用的 PagedResultDto
            return new PagedResultDto<SettleCompanySelectDto>(result.TotalCount, itemDtos);
        }

        /// <summary>
        /// 获取表格列表专用带依赖专项内容
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<PagedResultDto<SettleCompanyTableDto>> GetListTableAsync(GetInputDto input)
        {
            // Works like GetListSelectAsync, but maps each item to SettleCompanyTableDto instead.
            var result = await GetListAsync(input).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleCompanyDto>,
                List<SettleCompanyTableDto>>(result.Items.ToList());
            // 创建表格专用的 PagedResultDto
            return new PagedResultDto<SettleCompanyTableDto>(result.TotalCount, itemDtos);
        }
        /// <summary>
        /// 根据输入参数过滤
        /// </summary>
        /// <param name="query"></param>
        /// <param name="inputFilter"></param>
        /// <returns></returns>
        static IQueryable<SettleCompany> FilterByInputFilter(
            IQueryable<SettleCompany> query, string inputFilter)
        {
            // A null, empty or whitespace filter returns the query unchanged, so every row that
            // passed the cascade filter is listed.
            if (string.IsNullOrWhiteSpace(inputFilter)) return query;
            // Only these property names are handed to LambdaExpressionBuilder. To make another
            // column searchable, add its exact property name here.
            var filterFields = new string[]
            {
                "Number", //编号必须要
                "Name", //名称必须要
            };
            Expression<Func<SettleCompany, bool>> expression =
                LambdaExpressionBuilder.GetCommonFilterExpression<SettleCompany>(
                    filterFields, inputFilter);
            query = query.Where(expression);
            return query;
        }

        public async Task<bool> RefreshAllAsync()
        {
            // Loads every row with no cascade or text filter and writes the whole list back in one
            // UpdateManyAsync call. The method returns true in every case where no exception is
            // thrown.
            var items = (await _repository.GetQueryableAsync().ConfigureAwait(false)).ToList();
            bool flagUpdate = true;//需要更新时为真，可灵活增加更新条件
            if (flagUpdate)
            {
                foreach (var item in items)
                {
                    //重新刷新属性值的地方
                }
                await _repository.UpdateManyAsync(items).ConfigureAwait(false);
            }
            return true;
        }

        #endregion

        #region  //重写批量操作(POST批量增加、PUT批量修改、DELETE批量删除)
        /// <summary>
        /// This method needs the Create permission on top of the class-level permission.
        /// </summary>
        [Authorize("ProjectManagement.SettleCompany.Create")]
        public async Task<PagedResultDto<SettleCompanyDto>> PostList(List<CreateUpdateSettleCompanyDto> input)
        {
            // Entities are mapped in input order and inserted together. The returned DTOs are
            // mapped from those same entity objects after InsertManyAsync, and TotalCount equals
            // the number of items sent.
            var items = ObjectMapper.Map<List<CreateUpdateSettleCompanyDto>,
                List<SettleCompany>>(input);
            await _repository.InsertManyAsync(items).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleCompany>, List<SettleCompanyDto>>(items);
            return new PagedResultDto<SettleCompanyDto>(itemDtos.Count(), itemDtos);
        }

        /// <summary>
        /// Request body for PutList. Dtos carry the new values, Props optionally limits which
        /// properties are copied, and FlagGuid chooses whether rows are matched by Id or by Number.
        /// </summary>
        public class PutListDto
        {
            /// <summary>
            /// 要更新的Dto列表
            /// </summary>
            public List<SettleCompanyDto> Dtos { get; set; }

            /// <summary>
            /// 可为空，如不为空则表示按指定要同步更新的属性列表进行更新
            /// </summary>
            public string[]? Props { get; set; } = null;

            /// <summary>
            /// 更新时是否按Guid进行判断
            /// </summary>
            public bool FlagGuid { get; set; } = true;
        }

        [Authorize("ProjectManagement.SettleCompany.Update")]
        public async Task<PagedResultDto<SettleCompanyDto>> PutList(PutListDto input)
        {
            // A null Props selects the full-mapping branch. An empty array takes the reflection
            // branch and copies nothing, but the matched rows are still passed to UpdateManyAsync.
            var changeProps = input.Props; //要更新的字段数组，如果为空则表示按ViewModel全部字段来更新
            var dtos = input.Dtos;
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            // Only rows that pass the cascade filter can be matched. A DTO whose record is
            // filtered out or missing is skipped without error and left out of the result.
            query = await _commonAppService.FilterByCascadeIds<SettleCompany>(query,flagCascadeId)
                .ConfigureAwait(false);
            List<SettleCompany> changeList = new List<SettleCompany>();
            if (changeProps != null) //如配置更新字段则采用以下方式，否则有关联关系插入时可能会报错
            {
                var type = typeof(SettleCompany); //更新的Model
                var dtotype = typeof(SettleCompanyDto); //更新的Dto
                foreach (var item in dtos)
                {
                    SettleCompany? select;

                    // With FlagGuid true, rows are matched by Id. With it false, rows are matched
                    // by Number, and if several rows share that Number, FirstOrDefault takes the
                    // first one the query returns.
                    if (input.FlagGuid)
                        select = query.FirstOrDefault(x => x.Id == item.Id);
                    else
                        select = query.FirstOrDefault(x => x.Number == item.Number);

                    if (select != null)
                    {
                        changeList.Add(select);
                        foreach (var prop in changeProps)
                        {
                            // A name is used only if both types have a public property of exactly
                            // that name and the entity property has a public setter. For example,
                            // Props ["Name","Foo"] copies just Name when Foo is missing from
                            // either type.
                            var propinfo = type.GetProperty(prop);
                            var dtopropinfo = dtotype.GetProperty(prop);

                            if (propinfo != null && dtopropinfo != null
                                && propinfo.GetSetMethod() != null)
                            {
                                // The value is copied as is, with no conversion, so the entity and
                                // DTO property types must be compatible or SetValue throws.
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
                    // This branch always matches by Id, whatever FlagGuid says.
                    var change = query.FirstOrDefault(x => x.Id == dto.Id);
                    if (change != null)
                    {
                        // Maps the DTO onto the existing entity instance rather than creating a
                        // new one.
                        ObjectMapper.Map(dto, change);
                        changeList.Add(change);
                    }
                }
            }

            // The returned TotalCount is the number of rows actually matched and updated, which
            // can be smaller than the number of DTOs sent.
            await _repository.UpdateManyAsync(changeList).ConfigureAwait(false);
            var itemDtos = ObjectMapper.Map<List<SettleCompany>, List<SettleCompanyDto>>(changeList);
            return new PagedResultDto<SettleCompanyDto>(itemDtos.Count(), itemDtos);
        }

        [Authorize("ProjectManagement.SettleCompany.Delete")]
        public async Task<bool> DeleteList(List<SettleCompanyDto> input)
        {
            var query = await _repository.GetQueryableAsync().ConfigureAwait(false);
            query = await _commonAppService.FilterByCascadeIds<SettleCompany>(query,flagCascadeId)
                .ConfigureAwait(false);
            // Only Id is read from each DTO. Ids that are not found after the cascade filter are
            // ignored, and true is returned even when nothing is deleted.
            var ids = input.Select(x => x.Id).ToList();
            var items = query.Where(x => ids.Contains(x.Id)).ToList();
            await _repository.DeleteManyAsync(items).ConfigureAwait(false);
            return true;
        }

        #endregion
    }
}
