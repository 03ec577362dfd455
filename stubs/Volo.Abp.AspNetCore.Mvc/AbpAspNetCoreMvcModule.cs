// Stand-in for ABP's Volo.Abp.AspNetCore.Mvc (not served): serves the application services as
// controllers with ABP's conventional routes, verbs and binding, runs each call as a unit of work and
// turns ABP's exceptions into HTTP answers.
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Volo.Abp.Application;
using Volo.Abp.Authorization;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Volo.Abp.AspNetCore.Mvc;

[DependsOn(typeof(AbpDddApplicationModule))]
public class AbpAspNetCoreMvcModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services
            .AddControllers(options =>
            {
                options.Conventions.Add(new AbpServiceConvention());
                options.Filters.Add<AbpUnitOfWorkFilter>();
                options.Filters.Add<AbpExceptionFilter>();
            })
            .ConfigureApplicationPartManager(manager => manager.FeatureProviders.Add(new AbpAppServiceControllerFeatureProvider()));
        // Application services are created by DI (AppServiceConventionalRegistrar), not by MVC.
        context.Services.Replace(ServiceDescriptor.Transient<IControllerActivator, ServiceBasedControllerActivator>());
    }
}

/// <summary>Every public application service (IRemoteService) is a controller.</summary>
public class AbpAppServiceControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo typeInfo) =>
        typeInfo.IsClass && typeInfo.IsPublic && !typeInfo.IsAbstract && !typeInfo.ContainsGenericParameters
        && typeof(IRemoteService).IsAssignableFrom(typeInfo);
}

/// <summary>
/// Route api/app/{service name less AppService}[/{id}][/{method name less verb prefix and Async}],
/// kebab-case; the verb from an Http* attribute, else from the method name's prefix; the first complex
/// parameter from the body on POST and PUT.
/// </summary>
public class AbpServiceConvention : IApplicationModelConvention
{
    private static readonly (string Verb, string[] Prefixes)[] Verbs =
    [
        ("GET", ["GetList", "GetAll", "Get"]),
        ("PUT", ["Put", "Update"]),
        ("DELETE", ["Delete", "Remove"]),
        ("POST", ["Create", "Add", "Insert", "Post"]),
    ];

    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IRemoteService).IsAssignableFrom(c.ControllerType)))
        {
            controller.ControllerName = controller.ControllerType.Name.RemovePostFix("AppService");
            foreach (var action in controller.Actions)
            {
                ConfigureAction(controller, action);
            }
        }
    }

    private static void ConfigureAction(ControllerModel controller, ActionModel action)
    {
        var methodName = action.ActionMethod.Name.RemovePostFix("Async");
        var verb = action.Attributes.OfType<IActionHttpMethodProvider>().SelectMany(a => a.HttpMethods).FirstOrDefault()
                   ?? Verbs.FirstOrDefault(v => v.Prefixes.Any(p => methodName.StartsWith(p))).Verb
                   ?? "POST";
        var prefixes = Verbs.FirstOrDefault(v => v.Verb == verb).Prefixes ?? [];

        var url = "api/app/" + controller.ControllerName.ToKebabCase();
        if (action.Parameters.Any(p => p.ParameterName == "id")) url += "/{id}";
        var name = methodName.RemovePreFix(prefixes);
        if (name.Length > 0) url += "/" + name.ToKebabCase();

        // The selector keeps the action's attributes ([Authorize] ...) as endpoint metadata.
        var selector = action.Selectors[0];
        selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(url));
        selector.ActionConstraints.RemoveAll(c => c is HttpMethodActionConstraint);
        selector.ActionConstraints.Add(new HttpMethodActionConstraint([verb]));
        selector.EndpointMetadata.RemoveAll(m => m is HttpMethodMetadata);
        selector.EndpointMetadata.Add(new HttpMethodMetadata([verb]));

        if (verb is not ("POST" or "PUT")) return;
        var body = action.Parameters.FirstOrDefault(p => p.BindingInfo == null && !IsSimple(p.ParameterType)
                                                         && !typeof(IFormFile).IsAssignableFrom(p.ParameterType));
        if (body != null) body.BindingInfo = BindingInfo.GetBindingInfo([new FromBodyAttribute()]);
    }

    private static bool IsSimple(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid)
               || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan);
    }
}

/// <summary>ABP's unit of work: what the call changed on loaded entities is saved when it succeeds.</summary>
public class AbpUnitOfWorkFilter : IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var executed = await next();
        if (executed.Exception != null && !executed.ExceptionHandled) return;
        foreach (var dbContext in context.HttpContext.RequestServices.GetServices<DbContext>())
        {
            await dbContext.SaveChangesAsync();
        }
    }
}

/// <summary>UserFriendlyException → 403 with its message, entity not found → 404, policy refused → 401 or 403.</summary>
public class AbpExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        int? status = context.Exception switch
        {
            UserFriendlyException => StatusCodes.Status403Forbidden,
            EntityNotFoundException => StatusCodes.Status404NotFound,
            AbpAuthorizationException => context.HttpContext.User.Identity?.IsAuthenticated == true
                ? StatusCodes.Status403Forbidden
                : StatusCodes.Status401Unauthorized,
            _ => null,
        };
        if (status == null) return;
        context.Result = new ObjectResult(new { error = new { message = context.Exception.Message } }) { StatusCode = status };
        context.ExceptionHandled = true;
    }
}
