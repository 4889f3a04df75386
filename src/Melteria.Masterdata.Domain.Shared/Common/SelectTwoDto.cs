/*
 * Dropdown item with id, text and secondary text, and a result list that carries a total count.
 */
namespace Melteria.Masterdata.PagedResultToSelectTwo;

public class SelectTwoDto<T>
{
    public T Id { get; set; }
    public string Text { get; set; }
    public string SecondaryText { get; set; }

    public SelectTwoDto()
    {
    }

    public SelectTwoDto(T id)
    {
        Id = id;
    }
}

public class PagedResultSelectDto<T>
{
    public List<T> Results { get; set; } = [];
    public int TotalCount { get; set; }

    public PagedResultSelectDto()
    {
    }

    /// <summary>
    /// The total equals the list length, so this fits unpaged results; the two-argument constructor
    /// allows a larger total.
    /// </summary>
    public PagedResultSelectDto(List<T> results)
    {
        Results = results;
        TotalCount = results.Count;
    }

    public PagedResultSelectDto(int totalCount, List<T> results)
    {
        TotalCount = totalCount;
        Results = results;
    }
}
