/*
 * Builds the web host from the ABP module tree and initializes its modules. It then serves the
 * Identity account endpoints and the application service controllers.
 */
using Sylavex.ProjectManagement;
using Volo.Abp.Identity;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ReplaceConfiguration(builder.Configuration);
var application = await builder.Services.AddApplicationAsync<ProjectManagementHttpApiHostModule>();

var app = builder.Build();
await application.InitializeAsync(app.Services);

// Authentication must run before authorization so that policies see the signed-in user.
app.UseAuthentication();
app.UseAuthorization();
app.MapGroup("/api/account").MapIdentityApi<IdentityUser>();
app.MapControllers();

await app.RunAsync();

public partial class Program
{
}
