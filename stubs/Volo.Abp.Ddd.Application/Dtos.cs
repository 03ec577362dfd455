// Stand-in for ABP's Volo.Abp.Application.Dtos (Volo.Abp.Ddd.Application.Contracts, not served):
// the paged list answer and the paged, sorted list request.
namespace Volo.Abp.Application.Dtos;

public class PagedResultDto<T>
{
    public PagedResultDto()
    {
    }

    public PagedResultDto(long totalCount, IReadOnlyList<T> items)
    {
        TotalCount = totalCount;
        Items = items;
    }

    public long TotalCount { get; set; }

    public IReadOnlyList<T> Items { get; set; } = [];
}

public class PagedAndSortedResultRequestDto
{
    public string Sorting { get; set; }

    public int SkipCount { get; set; }

    public int MaxResultCount { get; set; } = 10;
}
