/*
 * Id, number and name of an assignment for pickers; the table form adds nothing.
 */
namespace Sylavex.ProjectManagement.SettleAssignments.Dtos;

public class SettleAssignmentSelectDto
{
    public Guid Id { get; set; }
    public string Number { get; set; }
    public string Name { get; set; }
}

public class SettleAssignmentTableDto : SettleAssignmentSelectDto
{
}
