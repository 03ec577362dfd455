/*
 * Create and update input for one assignment of a project, with the same fields as
 * SettleAssignment.
 */
namespace Sylavex.ProjectManagement.SettleAssignments.Dtos;

public class CreateUpdateSettleAssignmentDto
{
    public string CascadeId { get; set; }

    public Guid? ProjectId { get; set; }
    public string ProjectNameShort { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }

    /// <summary>
    /// Head counts per title level in TitleLevels order; Other covers any level outside that enum.
    /// </summary>
    public int ProfessorSum { get; set; }
    public int SeniorSum { get; set; }
    public int MiddleSum { get; set; }
    public int JuniorSum { get; set; }
    public int OtherSum { get; set; }

    /// <summary>
    /// Days per title level, paired with the head counts above.
    /// </summary>
    public int ProfessorSumDay { get; set; }
    public int SeniorSumDay { get; set; }
    public int MiddleSumDay { get; set; }
    public int JuniorSumDay { get; set; }
    public int OtherSumDay { get; set; }

    public decimal SettlementAmoun { get; set; }
}
