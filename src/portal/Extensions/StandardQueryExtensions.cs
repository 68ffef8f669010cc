/*
 * Applies a BaseFilterDTO's generic filtering and then its sorting to a query, logging the
 * requested sort to the console. A null filter returns the query as is.
 */
using System.Linq.Expressions;
using portal.DTOs;
using portal.Attributes;

namespace portal.Extensions;

public static class StandardQueryExtensions
{
    public static IQueryable<TDto> ApplyStandardQueryDTO<TDto, TFilter>(
        this IQueryable<TDto> query,
        TFilter filter
    )
        where TDto : class
        where TFilter : BaseFilterDTO
    {
        if (filter == null)
            return query;

        // Sorting comes after filtering, so the ordering is applied to the already narrowed query.
        Console.WriteLine("Applying standard query extensions...");
        Console.WriteLine($"Filter SortBy: {filter.SortBy}, SortDesc: {filter.SortDesc}");

        // Apply filtering first
        query = query.ApplyGenericFiltering(filter);

        // Then apply sorting
        query = query.ApplyGenericSorting(filter);

        return query;
    }
}
