using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleAssignments;

/// <summary>项目指派: a work order of a project, with its staff heads and days per title level.</summary>
public class SettleAssignment : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public Guid? ProjectId { get; set; }
    public string ProjectNameShort { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }

    // Heads per title level.
    public int ProfessorSum { get; set; }
    public int SeniorSum { get; set; }
    public int MiddleSum { get; set; }
    public int JuniorSum { get; set; }
    public int OtherSum { get; set; }

    // Days per title level.
    public int ProfessorSumDay { get; set; }
    public int SeniorSumDay { get; set; }
    public int MiddleSumDay { get; set; }
    public int JuniorSumDay { get; set; }
    public int OtherSumDay { get; set; }

    public decimal SettlementAmoun { get; set; }
}
