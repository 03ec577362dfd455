/*
 * ABP module for the application contracts, which depends on the domain module.
 */
using Volo.Abp.Modularity;

namespace Sylavex.ProjectManagement;

[DependsOn(typeof(ProjectManagementDomainModule))]
public class ProjectManagementApplicationContractsModule : AbpModule
{
}
