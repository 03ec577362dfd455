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
            query = await _commonAppService.FilterByCascadeIds(query, flagCascadeId);
            var item = query.FirstOrDefault(x => x.Id == id) ?? throw new Volo.Abp.Domain.Entities.EntityNotFoundException(typeof(SettleProject), id);

            var query2 = await _assignmentStaffRepository.GetQueryableAsync();
            var assignmentStaff = query2.Where(x => x.ProjectId == id).ToList();

            var query3 = await _staffRepository.GetQueryableAsync();
            var staff = query3;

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

            var listG = assignmentStaff.GroupBy(x => x.StaffId);
            foreach (var group in listG)
            {
                var staffiteam = staff.FirstOrDefault(x => x.Id == group.Key);

                int totalDays = 0;
                var listDate = group.GroupBy(x => x.Year);
                foreach (var itemdate in listDate)
                {
                    var listMonth = itemdate.GroupBy(x => x.Month);
                    foreach (var group2 in listMonth)
                    {
                        int LogAssignment = 0;
                        foreach (var item2 in group2)
                        {
                            LogAssignment = SylavexClassLibrary.BitLogicOr(LogAssignment, item2.LogAssignment);
                        }
                        var days = SylavexClassLibrary.Bit1Get(LogAssignment);
                        totalDays += days.Count();
                    }
                }
                switch (staffiteam?.TitleLevel)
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
            item.SettlementAmoun = (decimal)(item.PriceProfessorSum * item.ProfessorSumDay + item.PriceSeniorSum * item.SeniorSumDay + item.PriceMiddleSum * item.MiddleSumDay + item.PriceJuniorSum * item.JuniorSumDay + item.PriceOtherSum * item.OtherSumDay) / 10000m;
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
            var projectQuev = await _repository.GetQueryableAsync();
            var project = projectQuev.Where(x => x.Id == id);
            project = await _commonAppService.FilterByCascadeIds(project, flagCascadeId);
            if (project.Count() == 0) return null;
            var orgQue = await _orgRepository.GetQueryableAsync();

            if (input.OwnerCompanyId.HasValue )
            {
                var orgw = orgQue.FirstOrDefault(x => x.Id == input.OwnerCompanyId);
                if (orgw != null)
                {

                    input.CascadeId = orgw.CascadeId;
                }
            }


            var result = await base.UpdateAsync(id, input);
            return result;
        }
        #endregion

        #region 业务实现的方法
        #endregion
    }
}
