using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleAssignmentStaffs;

/// <summary>指派人员: one staff member booked on one assignment for one month.</summary>
public class SettleAssignmentStaff : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public Guid? ProjectId { get; set; }
    public Guid? AssignmentId { get; set; }
    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
    public string Duty { get; set; }

    public int Year { get; set; }
    public int Month { get; set; }

    /// <summary>The days worked on the assignment in the month, bit 0 = day 1.</summary>
    public int LogAssignment { get; set; }

    /// <summary>The days of LogAssignment also booked elsewhere (GetConflictLogWorkByProject).</summary>
    public int LogStaffMonth { get; set; }

    public int AchieveNum { get; set; }
    public decimal Cost { get; set; }
    public decimal RealDays { get; set; }
    public decimal DailyPay { get; set; }
}
