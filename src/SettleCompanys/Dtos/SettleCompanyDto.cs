/*
 * Shapes of a company. The input holds CascadeId, number and name, and the output adds Id. The
 * select and table forms carry only Id, number and name.
 */
namespace Sylavex.ProjectManagement.SettleCompanys.Dtos;

public class CreateUpdateSettleCompanyDto
{
    public string CascadeId { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
}

public class SettleCompanyDto : CreateUpdateSettleCompanyDto
{
    public Guid Id { get; set; }
}

public class SettleCompanySelectDto
{
    public Guid Id { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
}

public class SettleCompanyTableDto : SettleCompanySelectDto
{
}
