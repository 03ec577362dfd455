using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleStaffs;

/// <summary>结算人员: a staff member of a company's department.</summary>
public class SettleStaff : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public string Name { get; set; }
    public Guid? CompanyId { get; set; }
    public string CompanyNameShort { get; set; }
    public Guid? DepartmentId { get; set; }
    public string Department { get; set; }

    /// <summary>A TitleLevels name; others count as other.</summary>
    public string TitleLevel { get; set; }
    public string Degree { get; set; }
    public string Profession { get; set; }
    public string SpecializedField { get; set; }

    /// <summary>在职 when true, 离职 when false.</summary>
    public bool FlagWorking { get; set; }
}
