/*
 * Slim views of assignment staff rows. The select form names the staff member, and the table form
 * adds the year and month.
 */
namespace Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;

public class SettleAssignmentStaffSelectDto
{
    public Guid Id { get; set; }
    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
}

public class SettleAssignmentStaffTableDto : SettleAssignmentStaffSelectDto
{
    public int Year { get; set; }
    public int Month { get; set; }
}
