/*
 * Helpers for list queries: sorting by a dynamic LINQ string, which is skipped when blank or null,
 * and skip/take paging.
 */
using System.Linq.Dynamic.Core;

namespace Melteria.Masterdata.Extensions;

public static class QueryableExtensions
{
    public static IQueryable<T> ApplySorting<T>(this IQueryable<T> query, string sorting)
        => string.IsNullOrWhiteSpace(sorting) ? query : query.OrderBy(sorting);

    /// <summary>
    /// Apply this after sorting, otherwise the rows on each page have no defined order.
    /// </summary>
    public static IQueryable<T> ApplyPaging<T>(this IQueryable<T> query, int skipCount, int maxResultCount)
        => query.Skip(skipCount).Take(maxResultCount);
}
