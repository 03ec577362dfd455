/*
 * Entity that links one staff member to one project. The primary constructor sets both ids, and
 * CascadeId stays null until something assigns it.
 */
using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleProjects;

/// <summary>项目人员: a staff member of a project.</summary>
public class ProjectStaff(Guid projectId, Guid staffId) : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public Guid ProjectId { get; set; } = projectId;

    public Guid StaffId { get; set; } = staffId;
}
