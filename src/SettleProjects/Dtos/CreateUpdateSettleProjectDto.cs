/*
 * Create and update input for a settlement project. It holds the project's names, its build and
 * owner companies, the settlement flag and dates, and the heads, days and day prices per title
 * level. It also holds the settlement amount.
 */
namespace Sylavex.ProjectManagement.SettleProjects.Dtos;

public class CreateUpdateSettleProjectDto
{
    public string CascadeId { get; set; }

    public string Number { get; set; }
    public string Name { get; set; }
    public string NameShort { get; set; }

    public Guid? BuildCompanyId { get; set; }
    public string BuildCompanyNameShort { get; set; }
    public Guid? OwnerCompanyId { get; set; }
    public string OwnerCompanyNameShort { get; set; }

    /// <summary>管理单位, filled in on import; the project does not store it.</summary>
    public Guid? ManagementCompanyId { get; set; }
    /// <summary>
    /// Short name of the management company, paired with ManagementCompanyId; SettleProject has no
    /// field for it either.
    /// </summary>
    public string ManagementCompanyNameShort { get; set; }

    public bool FlagSettlement { get; set; }
    public DateTime? DateApproval { get; set; }
    public DateTime? DateFinish { get; set; }

    public int SettlementProfessorSum { get; set; }
    public int SettlementSeniorSum { get; set; }
    public int SettlementMiddleSum { get; set; }
    public int SettlementJuniorSum { get; set; }
    public int SettlementOtherSum { get; set; }

    public int ProfessorSumDay { get; set; }
    public int SeniorSumDay { get; set; }
    public int MiddleSumDay { get; set; }
    public int JuniorSumDay { get; set; }
    public int OtherSumDay { get; set; }

    /// <summary>
    /// Price of one day per title level. The entity documents SettlementAmoun as the sum of price ×
    /// days divided by 10000. For example, 5 senior days at 2000 give 10000 / 10000 = 1.
    /// </summary>
    public decimal PriceProfessorSum { get; set; }
    public decimal PriceSeniorSum { get; set; }
    public decimal PriceMiddleSum { get; set; }
    public decimal PriceJuniorSum { get; set; }
    public decimal PriceOtherSum { get; set; }

    public decimal SettlementAmoun { get; set; }
}
