namespace Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;

public class SettleAssignmentStaffDto : CreateUpdateSettleAssignmentStaffDto
{
    public Guid Id { get; set; }

    // Of the assignment, filled in by the staff log queries.
    public string AssignmentName { get; set; }
    public string AssignmentNumber { get; set; }
    public string ProjectNameShort { get; set; }
}
