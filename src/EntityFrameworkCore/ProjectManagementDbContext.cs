/*
 * Maps three groups of tables onto one EF Core context: the settlement entities, the organization
 * tree with its user links, and the ASP.NET Core Identity users and roles. The Identity base class
 * configures its own tables. The override then adds only what UserOrganization needs to be mapped.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Sylavex.CommonService.Organizations;
using Sylavex.CommonService.Users;
using Sylavex.ProjectManagement.SettleAssignments;
using Sylavex.ProjectManagement.SettleAssignmentStaffs;
using Sylavex.ProjectManagement.SettleCompanys;
using Sylavex.ProjectManagement.SettleProjects;
using Sylavex.ProjectManagement.SettleStaffs;
using Sylavex.ProjectManagement.SettleStaffWorkDiarys;
using Volo.Abp.Identity;

namespace Sylavex.ProjectManagement.EntityFrameworkCore;

/// <summary>The settlement tables, the CommonService's organizations and the Identity tables, in one database.</summary>
public class ProjectManagementDbContext(DbContextOptions<ProjectManagementDbContext> options)
    : IdentityDbContext<IdentityUser, IdentityRole, Guid>(options)
{
    public DbSet<SettleProject> SettleProjects { get; set; }
    public DbSet<ProjectStaff> ProjectStaffs { get; set; }
    public DbSet<SettleAssignment> SettleAssignments { get; set; }
    public DbSet<SettleAssignmentStaff> SettleAssignmentStaffs { get; set; }
    public DbSet<SettleCompany> SettleCompanys { get; set; }
    public DbSet<SettleStaff> SettleStaffs { get; set; }
    public DbSet<SettleStaffWorkDiary> SettleStaffWorkDiarys { get; set; }

    public DbSet<Organization> Organizations { get; set; }
    public DbSet<UserOrganization> UserOrganizations { get; set; }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // This call has to come first, because it builds the Identity schema; without it the users
        // and roles stay unmapped.
        base.OnModelCreating(builder);
        // UserOrganization has no Id of its own, so EF needs this composite key. The key also
        // stops the same user being linked to the same organization twice.
        builder.Entity<UserOrganization>().HasKey(x => new { x.UserId, x.OrganizationId });
    }
}
