using Volo.Abp.Application.Dtos;

namespace Sylavex.ProjectManagement;

/// <summary>
/// List request of the services: paging and sorting, a free-text Filter and SelectTypes, a JSON
/// object of the service's own filters.
/// </summary>
public class GetInputDto : PagedAndSortedResultRequestDto
{
    public string Filter { get; set; }

    public string SelectTypes { get; set; }
}
