/*
 * Shapes of one staff member's work diary for one year. The input mirrors SettleStaffWorkDiary,
 * with a day bit mask and a worked-day count for each month. The output adds the Id and the staff
 * member's title level, department and working flag. The select and table forms carry the staff
 * member and the year.
 */
namespace Sylavex.ProjectManagement.SettleStaffWorkDiarys.Dtos;

public class CreateUpdateSettleStaffWorkDiaryDto
{
    public string CascadeId { get; set; }

    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
    public Guid? CompanyId { get; set; }
    public int Year { get; set; }

    /// <summary>
    /// Bit masks of the days worked, with bit 0 for day 1; for example, LogJanuary = 0b101 means
    /// January 1 and 3.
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
    /// Number of days in the same month's Log mask, as the entity describes it; for example, a mask
    /// of 0b101 gives 2.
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

public class SettleStaffWorkDiaryDto : CreateUpdateSettleStaffWorkDiaryDto
{
    public Guid Id { get; set; }

    // Of the staff member, filled in by GetWorkDiaries.
    public string TitleLevel { get; set; }
    public string Department { get; set; }
    /// <summary>
    /// True for 在职 and false for 离职, as on SettleStaff.
    /// </summary>
    public bool FlagWorking { get; set; }
}

public class SettleStaffWorkDiarySelectDto
{
    public Guid Id { get; set; }
    public Guid? StaffId { get; set; }
    public string StaffName { get; set; }
    public int Year { get; set; }
}

public class SettleStaffWorkDiaryTableDto : SettleStaffWorkDiarySelectDto
{
}
