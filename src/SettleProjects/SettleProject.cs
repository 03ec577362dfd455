using Sylavex.ProjectManagement.commons;
using Volo.Abp.Domain.Entities;

namespace Sylavex.ProjectManagement.SettleProjects;

/// <summary>结算项目: a project whose staff days are settled per title level.</summary>
public class SettleProject : Entity<Guid>, ICascadedId
{
    public string CascadeId { get; set; }

    public string Number { get; set; }
    public string Name { get; set; }
    public string NameShort { get; set; }

    /// <summary>建设单位</summary>
    public Guid? BuildCompanyId { get; set; }
    public string BuildCompanyNameShort { get; set; }

    /// <summary>业主单位, a department under the build company.</summary>
    public Guid? OwnerCompanyId { get; set; }
    public string OwnerCompanyNameShort { get; set; }

    public bool FlagSettlement { get; set; }
    public DateTime? DateApproval { get; set; }
    public DateTime? DateFinish { get; set; }

    // Heads per title level.
    public int SettlementProfessorSum { get; set; }
    public int SettlementSeniorSum { get; set; }
    public int SettlementMiddleSum { get; set; }
    public int SettlementJuniorSum { get; set; }
    public int SettlementOtherSum { get; set; }

    // Days per title level.
    public int ProfessorSumDay { get; set; }
    public int SeniorSumDay { get; set; }
    public int MiddleSumDay { get; set; }
    public int JuniorSumDay { get; set; }
    public int OtherSumDay { get; set; }

    // Price of a day per title level.
    public decimal PriceProfessorSum { get; set; }
    public decimal PriceSeniorSum { get; set; }
    public decimal PriceMiddleSum { get; set; }
    public decimal PriceJuniorSum { get; set; }
    public decimal PriceOtherSum { get; set; }

    /// <summary>Σ price × days / 10000 (万元).</summary>
    public decimal SettlementAmoun { get; set; }
}
