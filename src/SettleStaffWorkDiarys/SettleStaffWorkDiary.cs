/*
 * Entity for one staff member's work diary of one Year. CascadeId places it in the organization
 * tree.
 */
using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys;

/// <summary>
/// 人员工作日报: one staff member's year; for each month the days worked as a bit mask (bit 0 = day 1)
/// and their count.
/// </summary>
public class SettleStaffWorkDiary : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
    public Guid? CompanyId { get; set; }
    public int Year { get; set; }

    /// <summary>
    /// One int per month can hold 31 days, so bit 30 is day 31. For example, days 1 and 31 give 1 +
    /// 2^30 = 1073741825. Bit1Get turns that mask back into [1, 31].
    /// </summary>
    public int LogJanuary { get; set; }
    public int LogFebruary { get; set; }
    public int LogMarch { get; set; }
    public int LogApril { get; set; }
    public int LogMay { get; set; }
    public int LogJune { get; set; }
    public int LogJuly { get; set; }
    public int LogAugust { get; set; }
    public int LogSeptember { get; set; }
    public int LogOctober { get; set; }
    public int LogNovember { get; set; }
    public int LogDecember { get; set; }

    /// <summary>
    /// Worked-day counts per month, stored apart from the masks. Anything that writes a mask has to
    /// keep the matching count in step, for example 2 for a mask of 0b101.
    /// </summary>
    public int WorkJanuarySum { get; set; }
    public int WorkFebruarySum { get; set; }
    public int WorkMarchSum { get; set; }
    public int WorkAprilSum { get; set; }
    public int WorkMaySum { get; set; }
    public int WorkJuneSum { get; set; }
    public int WorkJulySum { get; set; }
    public int WorkAugustSum { get; set; }
    public int WorkSeptemberSum { get; set; }
    public int WorkOctoberSum { get; set; }
    public int WorkNovemberSum { get; set; }
    public int WorkDecemberSum { get; set; }
}
