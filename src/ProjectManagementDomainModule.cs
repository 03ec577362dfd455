/*
 * ABP module for the domain layer; it configures nothing itself.
 */
using Volo.Abp.Modularity;

namespace Sylavex.ProjectManagement;

public class ProjectManagementDomainModule : AbpModule
{
}
