/*
 * Implements reading and updating for settlement projects, both limited to projects that pass the
 * cascade-ID filter. GetAsync loads one project and recomputes its staff counts and working days
 * per title level from its assignment-staff records. It then prices those days into a settlement
 * amount before mapping to the DTO. UpdateAsync checks that the project is visible, copies the
 * owner organization's CascadeId onto the input, and hands off to the base CRUD update.
 */
using Microsoft.AspNetCore.Authorization;
using Sylavex.ClassLibrary;
using Sylavex.CommonService.Organizations;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleProjects.Dtos;
using Sylavex.ProjectManagement.SettleStaffs;
using System;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Repositories;

namespace Sylavex.ProjectManagement.SettleProjects
{
    /// <summary>
    /// 结算项目应用服务
    /// </summary>
    [Authorize("ProjectManagement.SettleProject")]
    public partial class SettleProjectAppService : CrudAppService<SettleProject, SettleProjectDto, Guid, GetInputDto, CreateUpdateSettleProjectDto, CreateUpdateSettleProjectDto>, ISettleProjectAppService
    {
        /// <summary>
        /// 获取
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override async Task<SettleProjectDto> GetAsync(Guid id)
        {
            var query = await _repository.GetQueryableAsync();
            // A project that exists but is filtered out here is reported as not found, the same as
            // a missing id.
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var item = query.FirstOrDefault(x => x.Id == id) ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(SettleProject), id);

            var assignmentStaffQuery = await _assignmentStaffRepository.GetQueryableAsync();
            var assignmentStaffList = assignmentStaffQuery.Where(x => x.ProjectId == id).ToList();

            var staffQuery = await _staffRepository.GetQueryableAsync();

            // The counters are zeroed so the totals below come only from this recomputation, not
            // from any values already on the entity.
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

            // Each distinct StaffId counts once toward its level, however many assignment records
            // it has.
            var staffGroup = assignmentStaffList.GroupBy(x => x.StaffId);
            foreach (var group in staffGroup)
            {
                // One lookup per staff member. If none is found, staff is null and the switch
                // falls to the default branch.
                var staff = staffQuery.FirstOrDefault(x => x.Id == group.Key);

                int totalDays = 0;
                var staffYearGroup = group.GroupBy(x => x.Year);
                foreach (var staffYear in staffYearGroup)
                {
                    var staffMonthGroup = staffYear.GroupBy(x => x.Month);
                    foreach (var staffMonth in staffMonthGroup)
                    {
                        // All records for one staff member in one year and month are folded into a
                        // single value with BitLogicOr. The count of items Bit1Get returns for
                        // that value is added as that month's days.
                        int logAssignment = 0;
                        foreach (var assignmentStaff in staffMonth)
                        {
                            logAssignment = SylavexClassLibrary.BitLogicOr(logAssignment, assignmentStaff.LogAssignment);
                        }
                        var days = SylavexClassLibrary.Bit1Get(logAssignment);
                        totalDays += days.Count();
                    }
                }
                // Title levels are matched as exact strings. Any other value, or a null, is
                // counted under Other.
                switch (staff?.TitleLevel)
                {
                    case "教高":
                        item.SettlementProfessorSum++;
                        item.ProfessorSumDay += totalDays;

                        break;
                    case "高级":
                        item.SettlementSeniorSum++;
                        item.SeniorSumDay += totalDays;
                        break;
                    case "中级":
                        item.SettlementMiddleSum++;
                        item.MiddleSumDay += totalDays;
                        break;
                    case "助理":
                        item.SettlementJuniorSum++;
                        item.JuniorSumDay += totalDays;
                        break;
                    default:
                        item.SettlementOtherSum++;
                        item.OtherSumDay += totalDays;
                        break;
                }
            }
            // Each level's price times its days, summed, then divided by 10000. For example, price
            // 2000 with 5 professor days and all other levels zero gives 10000 / 10000 = 1.
            item.SettlementAmoun = (item.PriceProfessorSum * item.ProfessorSumDay + item.PriceSeniorSum * item.SeniorSumDay + item.PriceMiddleSum * item.MiddleSumDay + item.PriceJuniorSum * item.JuniorSumDay + item.PriceOtherSum * item.OtherSumDay) / 10000m;
            return ObjectMapper.Map<SettleProject, SettleProjectDto>(item);
        }

        #region 必须实现的方法，赋级联ID
        /// <summary>
        /// 修改更新结算项目记录
        /// </summary>
        /// <param name="id">主键</param>
        /// <param name="input">ViewModel</param>
        /// <returns></returns>
        public override async Task<SettleProjectDto> UpdateAsync(Guid id, CreateUpdateSettleProjectDto input)
        {
            var query = await _repository.GetQueryableAsync();
            var projectQuery = query.Where(x => x.Id == id);
            projectQuery = await _commonAppService.FilterByCascadeIds(projectQuery, flagCascadeId);
            // Returns null rather than throwing when the project is missing or filtered out. This
            // check must run before the base update.
            if (projectQuery.Count() == 0) return null;
            var orgQuery = await _orgRepository.GetQueryableAsync();

            // When the owner organization is given and found, its CascadeId replaces the one on
            // the input. If it is not found, the input's CascadeId is kept.
            if (input.OwnerCompanyId.HasValue)
            {
                var org = orgQuery.FirstOrDefault(x => x.Id == input.OwnerCompanyId);
                if (org != null)
                {

                    input.CascadeId = org.CascadeId;
                }
            }


            var result = await base.UpdateAsync(id, input);
            return result;
        }
        #endregion

    }
}
