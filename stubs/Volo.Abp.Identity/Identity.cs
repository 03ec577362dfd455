// Stand-in for ABP's Volo.Abp.Identity (Identity.Domain and Identity.EntityFrameworkCore, not served):
// users, roles and the user manager over ASP.NET Core Identity with Guid keys. The host registers the
// Identity stores on its DbContext.
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;

namespace Volo.Abp.Identity
{
    public class IdentityUser : IdentityUser<Guid>
    {
    }

    public class IdentityRole : IdentityRole<Guid>
    {
    }

    public class IdentityUserManager(
        IUserStore<IdentityUser> store,
        IOptions<IdentityOptions> optionsAccessor,
        IPasswordHasher<IdentityUser> passwordHasher,
        IEnumerable<IUserValidator<IdentityUser>> userValidators,
        IEnumerable<IPasswordValidator<IdentityUser>> passwordValidators,
        ILookupNormalizer keyNormalizer,
        IdentityErrorDescriber errors,
        IServiceProvider services,
        ILogger<UserManager<IdentityUser>> logger)
        : UserManager<IdentityUser>(store, optionsAccessor, passwordHasher, userValidators, passwordValidators, keyNormalizer, errors, services, logger)
    {
    }
}

namespace Volo.Abp.Identity.EntityFrameworkCore
{
    public class AbpIdentityEntityFrameworkCoreModule : AbpModule
    {
    }
}
