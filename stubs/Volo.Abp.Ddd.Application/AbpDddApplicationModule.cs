// Stand-in for ABP's AbpDddApplicationModule (Volo.Abp.Ddd.Application, not served): registers every
// application service of the modules, with its LazyServiceProvider set, and the permission policies.
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace Volo.Abp.Application;

public class AbpDddApplicationModule : AbpModule
{
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddConventionalRegistrar(new AppServiceConventionalRegistrar());
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddHttpContextAccessor();
        context.Services.AddAuthorization();
        context.Services.Replace(ServiceDescriptor.Singleton<IAuthorizationPolicyProvider, PermissionPolicyProvider>());
    }
}

/// <summary>
/// Registers each application service as itself and as its service interfaces, transient, created
/// by DI with LazyServiceProvider set to the scope it is created in.
/// </summary>
public class AppServiceConventionalRegistrar : ConventionalRegistrarBase
{
    public override void AddType(IServiceCollection services, Type type)
    {
        if (!type.IsClass || type.IsAbstract || type.IsGenericType || !typeof(ApplicationService).IsAssignableFrom(type)) return;

        services.TryAddTransient(type, sp =>
        {
            var service = (ApplicationService)ActivatorUtilities.CreateInstance(sp, type);
            service.LazyServiceProvider = sp;
            return service;
        });
        foreach (var serviceInterface in type.GetInterfaces().Where(i => typeof(IApplicationService).IsAssignableFrom(i) && i != typeof(IApplicationService)))
        {
            services.TryAddTransient(serviceInterface, sp => sp.GetRequiredService(type));
        }
    }
}
