// Stand-in for ABP's Volo.Abp.Application.Services.ApplicationService (Volo.Abp.Ddd.Application, not
// served). ABP fills LazyServiceProvider by property injection; here the application services are
// registered by AppServiceConventionalRegistrar, which sets it, so ObjectMapper and CurrentUser need
// no constructor arguments.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services;

public interface IApplicationService : IRemoteService
{
}

public abstract class ApplicationService : IApplicationService
{
    public IServiceProvider LazyServiceProvider { get; set; }

    protected Type LocalizationResource { get; set; }

    /// <summary>The module whose mapper (AddAutoMapperObjectMapper) ObjectMapper uses; null for the default one.</summary>
    protected Type ObjectMapperContext { get; set; }

    protected IObjectMapper ObjectMapper => (IObjectMapper)LazyServiceProvider.GetRequiredService(
        ObjectMapperContext == null ? typeof(IObjectMapper) : typeof(IObjectMapper<>).MakeGenericType(ObjectMapperContext));

    protected ICurrentUser CurrentUser => LazyServiceProvider.GetRequiredService<ICurrentUser>();
}
