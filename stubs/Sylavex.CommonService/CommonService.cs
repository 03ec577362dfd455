// Stand-in for the maker's Sylavex.CommonService (not served): the organization tree and the links of
// users to organizations. The CommonService keeps these rows; here they are two tables of the host's
// DbContext, filled with SQL.
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;

namespace Sylavex.CommonService.Organizations
{
    public class Organization : Entity<Guid>
    {
        public string Name { get; set; }

        public Guid? Pid { get; set; }

        /// <summary>The path of ids from the root; a descendant's CascadeId contains its ancestors'.</summary>
        public string CascadeId { get; set; }
    }
}

namespace Sylavex.CommonService.Users
{
    public class UserOrganization : Entity
    {
        public Guid UserId { get; set; }

        public Guid OrganizationId { get; set; }
    }
}

namespace Sylavex.CommonService.EntityFrameworkCore
{
    public class CommonServiceEntityFrameworkCoreModule : AbpModule
    {
    }
}
