// Stand-in for the ZalnoLor framework's paged request and result DTOs.
namespace ValdeRa.ZalnoLor.Application.Dtos;

public class PagedResultRequestDto
{
    public int SkipCount { get; set; }
    public int MaxResultCount { get; set; } = 10;
}

public class PagedAndSortedResultRequestDto : PagedResultRequestDto
{
    public string? Sorting { get; set; }
}

public class PagedResultDto<T>
{
    public IReadOnlyList<T> Items { get; set; } = [];
    public long TotalCount { get; set; }
}
