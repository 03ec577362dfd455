/*
 * An assignment as the services return it: the input fields plus its Id.
 */
namespace Sylavex.ProjectManagement.SettleAssignments.Dtos;

public class SettleAssignmentDto : CreateUpdateSettleAssignmentDto
{
    public Guid Id { get; set; }
}
