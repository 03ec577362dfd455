/*
 * Abstract base for application services that points the inherited localization at
 * ProjectManagementResource and object mapping at this module's mapper context.
 */
using Sylavex.ProjectManagement.Localization;
using Volo.Abp.Application.Services;

namespace Sylavex.ProjectManagement;

/* Inherit your application services from this class.
 */
public abstract class ProjectManagementAppService : ApplicationService
{
    protected ProjectManagementAppService()
    {
        LocalizationResource = typeof(ProjectManagementResource);
        ObjectMapperContext = typeof(ProjectManagementApplicationModule);
    }
}
