using Microsoft.AspNetCore.Authorization;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.ObjectMapping;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys;
[Authorize("ProjectManagement.SettleStaffWorkDiary")]
public partial class SettleStaffWorkDiaryAppService : CrudAppService<
        SettleStaffWorkDiary,
        SettleStaffWorkDiaryDto,
        Guid,
        GetInputDto,
        CreateUpdateSettleStaffWorkDiaryDto,
        CreateUpdateSettleStaffWorkDiaryDto>,
    ISettleStaffWorkDiaryAppService
{

}
