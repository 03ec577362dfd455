using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Sylavex.ProjectManagement.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.AspNetCore.Mvc;
using IdentityRole = Volo.Abp.Identity.IdentityRole;
using IdentityUser = Volo.Abp.Identity.IdentityUser;
using IdentityUserManager = Volo.Abp.Identity.IdentityUserManager;
using Volo.Abp.Modularity;

namespace Sylavex.ProjectManagement;

/// <summary>
/// The web host: the database, sign-in by ASP.NET Core Identity's bearer tokens, and the
/// application services served over HTTP.
/// </summary>
[DependsOn(
    typeof(ProjectManagementApplicationModule),
    typeof(AbpAspNetCoreMvcModule)
    )]
public class ProjectManagementHttpApiHostModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();

        // Dates from JSON come without a kind; store them as they come, as timestamp without time zone.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        context.Services.AddAbpDbContext<ProjectManagementDbContext>(options =>
            // The services run queries while enumerating others. Npgsql refuses that unless EF buffers
            // the results, and the retrying execution strategy makes it buffer them.
            options.UseNpgsql(configuration.GetConnectionString("Default"), npgsql => npgsql.EnableRetryOnFailure()));

        context.Services.AddAuthentication(IdentityConstants.BearerScheme).AddBearerToken(IdentityConstants.BearerScheme);
        context.Services.AddIdentityCore<IdentityUser>()
            .AddRoles<IdentityRole>()
            .AddEntityFrameworkStores<ProjectManagementDbContext>()
            .AddUserManager<IdentityUserManager>()
            .AddApiEndpoints();
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        using var scope = context.ServiceProvider.CreateScope();
        await scope.ServiceProvider.GetRequiredService<ProjectManagementDbContext>().Database.EnsureCreatedAsync();

        // The role admin holds every permission; its user signs in with the email as user name.
        var roleManager = scope.ServiceProvider.GetRequiredService<RoleManager<IdentityRole>>();
        if (!await roleManager.RoleExistsAsync("admin"))
        {
            await roleManager.CreateAsync(new IdentityRole { Name = "admin" });
        }

        var configuration = context.ServiceProvider.GetRequiredService<IConfiguration>();
        var email = configuration["Admin:Email"];
        var userManager = scope.ServiceProvider.GetRequiredService<IdentityUserManager>();
        if (await userManager.FindByEmailAsync(email) == null)
        {
            var admin = new IdentityUser { UserName = email, Email = email, EmailConfirmed = true };
            var result = await userManager.CreateAsync(admin, configuration["Admin:Password"]);
            if (!result.Succeeded) throw new AbpException(string.Join(" ", result.Errors.Select(e => e.Description)));
            await userManager.AddToRoleAsync(admin, "admin");
        }
    }
}
