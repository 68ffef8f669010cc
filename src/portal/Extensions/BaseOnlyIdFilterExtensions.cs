/*
 * Pages a query by raw skip and take values from a BaseFilterWithOnlyIdDTO; a null filter returns
 * the query untouched.
 */
using portal.DTOs;

namespace portal.Extensions;

public static class BaseOnlyIdFilterExtensions
{
    public static IQueryable<TDto> ApplyBaseFilterOnlyIdDTO<TDto>(this IQueryable<TDto> query, BaseFilterWithOnlyIdDTO filter, int maxTake = 1000)
        where TDto : class
    {
        if (filter == null)
            return query;

        int skip = filter.Skip ?? 0;
        // A missing Take means as many rows as maxTake allows, and a larger Take, say 5000 with
        // the default, is cut to 1000.
        int take = filter.Take ?? maxTake;

        if (take > maxTake)
            take = maxTake; // hạn chế lấy quá nhiều

        return query
            .Skip(skip)
            .Take(take);
    }
}
