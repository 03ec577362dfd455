// Stand-in for ABP's Volo.Abp.Users.ICurrentUser (Volo.Abp.Security, not served): the signed-in user
// of the HTTP call, read from its claims.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Users;

public interface ICurrentUser
{
    Guid? Id { get; }

    string Email { get; }
}

public class CurrentUser(IHttpContextAccessor httpContextAccessor) : ICurrentUser, ITransientDependency
{
    private ClaimsPrincipal Principal => httpContextAccessor.HttpContext?.User;

    public Guid? Id => Guid.TryParse(Principal?.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : null;

    public string Email => Principal?.FindFirstValue(ClaimTypes.Email);
}
