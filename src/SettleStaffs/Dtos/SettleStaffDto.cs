/*
 * Shapes of a staff member. The input holds company, department, title level, education and the
 * working flag, and the output adds Id. The select and table forms carry Id and name.
 */
namespace Sylavex.ProjectManagement.SettleStaffs.Dtos;

public class CreateUpdateSettleStaffDto
{
    public string CascadeId { get; set; }

    public string Name { get; set; }
    public Guid? CompanyId { get; set; }
    public string CompanyNameShort { get; set; }
    public Guid? DepartmentId { get; set; }
    public string Department { get; set; }

    /// <summary>
    /// A TitleLevels name; any other text counts as other in the settlement.
    /// </summary>
    public string TitleLevel { get; set; }
    public string Degree { get; set; }
    public string Profession { get; set; }
    public string SpecializedField { get; set; }

    public bool FlagWorking { get; set; }
}

public class SettleStaffDto : CreateUpdateSettleStaffDto
{
    public Guid Id { get; set; }
}

public class SettleStaffSelectDto
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}

public class SettleStaffTableDto : SettleStaffSelectDto
{
}
