/*
 * Create and update input for a SettleAssignmentStaff row, which books one staff member on one
 * assignment in one Year and Month.
 */
namespace Sylavex.ProjectManagement.SettleAssignmentStaffs.Dtos;

public class CreateUpdateSettleAssignmentStaffDto
{
    public string CascadeId { get; set; }

    public Guid? ProjectId { get; set; }
    public Guid? AssignmentId { get; set; }
    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
    public string Duty { get; set; }

    public int Year { get; set; }
    public int Month { get; set; }
    /// <summary>
    /// Day bit masks as on the entity, with bit 0 for day 1; for example, 0b101 means days 1 and 3.
    /// </summary>
    public int LogAssignment { get; set; }
    public int LogStaffMonth { get; set; }

    public int AchieveNum { get; set; }
    public decimal Cost { get; set; }
    public decimal RealDays { get; set; }
    public decimal DailyPay { get; set; }
}
