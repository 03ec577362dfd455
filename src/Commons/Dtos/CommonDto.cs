/*
 * A data transfer object that carries a single integer Value.
 */
namespace Sylavex.ProjectManagement.Commons.Dtos;

public class CommonDto
{
    public int Value { get; set; }
}
