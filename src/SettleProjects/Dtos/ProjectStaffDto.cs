/*
 * Input and output that link a staff member to a project by their ids.
 */
namespace Sylavex.ProjectManagement.SettleProjects.Dtos;

public class CreateUpdateProjectStaffDto
{
    public Guid ProjectId { get; set; }
    public Guid StaffId { get; set; }
}

public class ProjectStaffDto : CreateUpdateProjectStaffDto
{
}
