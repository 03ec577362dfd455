// Stand-in for ABP's permission system (Volo.Abp.Authorization and the permission management module,
// not served): a policy name is a permission, granted to the role admin and to the roles that hold a
// role claim "Permission" with that name.
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;

namespace Volo.Abp.Authorization;

public class PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : DefaultAuthorizationPolicyProvider(options)
{
    public const string PermissionClaimType = "Permission";

    public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
    {
        return await base.GetPolicyAsync(policyName)
               ?? new AuthorizationPolicyBuilder()
                   .RequireAuthenticatedUser()
                   .RequireAssertion(c => c.User.IsInRole("admin") || c.User.HasClaim(PermissionClaimType, policyName))
                   .Build();
    }
}

/// <summary>A policy check of an application service failed: 401 when not signed in, else 403.</summary>
public class AbpAuthorizationException(string message) : AbpException(message)
{
}
