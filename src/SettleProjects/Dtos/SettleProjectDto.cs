/*
 * A project as the services return it: the input fields plus its Id.
 */
namespace Sylavex.ProjectManagement.SettleProjects.Dtos;

public class SettleProjectDto : CreateUpdateSettleProjectDto
{
    public Guid Id { get; set; }
}
