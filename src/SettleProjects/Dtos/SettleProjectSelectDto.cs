/*
 * Id, number, name and short name of a project for pickers; the table form adds nothing.
 */
namespace Sylavex.ProjectManagement.SettleProjects.Dtos;

public class SettleProjectSelectDto
{
    public Guid Id { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
    public string NameShort { get; set; }
}

public class SettleProjectTableDto : SettleProjectSelectDto
{
}
