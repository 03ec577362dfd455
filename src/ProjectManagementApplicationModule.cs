/*
 * Declares the application module; DependsOn makes ABP configure the listed modules first, and
 * ConfigureServices wires AutoMapper to this assembly's profiles.
 */
using Microsoft.Extensions.DependencyInjection;
using Sylavex.CommonService.EntityFrameworkCore;
using Volo.Abp.Application;
using Volo.Abp.AutoMapper;
using Volo.Abp.Identity.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Sylavex.ProjectManagement;

[DependsOn(
    typeof(CommonServiceEntityFrameworkCoreModule),
    typeof(AbpIdentityEntityFrameworkCoreModule),
    typeof(ProjectManagementDomainModule),
    typeof(ProjectManagementApplicationContractsModule),
    typeof(AbpDddApplicationModule),
    typeof(AbpAutoMapperModule)
    )]
public class ProjectManagementApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // Registers AutoMapper as the object mapper for the context keyed by this module type, the
        // one the base app service selects.
        context.Services.AddAutoMapperObjectMapper<ProjectManagementApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            // With validate false, unmapped destination members do not fail startup.
            options.AddMaps<ProjectManagementApplicationModule>(validate: false);
        });
    }
}
