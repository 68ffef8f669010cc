/*
 * Runs a query and wraps one page of it with paging metadata. It accepts two filter styles: page
 * number and size from a BaseFilterDTO, or raw skip and take from a BaseFilterWithOnlyIdDTO. In
 * both, the total is counted over the whole query before the page is fetched. A null filter throws
 * ArgumentNullException, and any other filter type throws InvalidOperationException.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;

namespace portal.Extensions;

public static class PaginationExtensions
{
    /// <summary>
    /// Apply pagination to the query based on BaseFilterDTO (it calculates skip/take itself).
    /// </summary>
    public static async Task<PagedResponse<TDto>> ApplyPaginationAsync<TDto, TFilter>(
        this IQueryable<TDto> query,
        TFilter filter,
        int defaultPageSize = 20,
        int maxPageSize = 200)
        where TDto : class
        where TFilter : FilterDTO
    {
        if (filter == null)
            throw new ArgumentNullException(nameof(filter));

        // EF Core's CountAsync and ToListAsync throw when the provider is not an
        // IAsyncQueryProvider, as with in-memory sequences, so such queries use the synchronous
        // Count and ToList.
        bool isAsyncQuery = query.Provider is Microsoft.EntityFrameworkCore.Query.IAsyncQueryProvider;

        if (filter is BaseFilterDTO baseFilter)
        {
            int page = baseFilter.Page <= 0 ? 1 : baseFilter.Page;
            int pageSize = baseFilter.PageSize <= 0 ? defaultPageSize : baseFilter.PageSize;

            if (pageSize > maxPageSize) pageSize = maxPageSize;

            // A page below 1 becomes 1, a size below 1 becomes defaultPageSize, and the size is
            // capped at maxPageSize. Page 3 of size 20 skips 40 rows, and 45 rows in total make
            // ceil(45 / 20) = 3 pages.
            int skip = (page - 1) * pageSize;
            int take = pageSize;
            int totalCount = isAsyncQuery
                ? await query.CountAsync()
                : query.Count();

            var data = isAsyncQuery
                ? await query.Skip(skip).Take(take).ToListAsync()
                : query.Skip(skip).Take(take).ToList();

            var meta = new PaginationMeta
            {
                TotalCount = totalCount,
                PageSize = pageSize,
                CurrentPage = page,
                TotalPages = (int)Math.Ceiling((double)totalCount / pageSize),
            };

            return new PagedResponse<TDto>
            {
                Data = data,
                Meta = meta
            };
        }

        else if (filter is BaseFilterWithOnlyIdDTO baseFilterWithOnlyIdDTO)
        {
            int skip = baseFilterWithOnlyIdDTO.Skip ?? 0;
            int take = baseFilterWithOnlyIdDTO.Take ?? defaultPageSize;

            // Only the upper bound is enforced here; a missing Skip starts at row 0 and a missing
            // Take uses defaultPageSize.
            if (take > maxPageSize) take = maxPageSize;

            var totalCount = isAsyncQuery
                ? await query.CountAsync()
                : query.Count();

            var data = isAsyncQuery
                ? await query.Skip(skip).Take(take).ToListAsync()
                : query.Skip(skip).Take(take).ToList();
            var meta = new PaginationMeta
            {
                TotalCount = totalCount,
                PageSize = take,
                CurrentPage = take > 0 ? (skip / take) + 1 : 1,
                TotalPages = take > 0 ? (int)Math.Ceiling((double)totalCount / take) : 0,
            };
            return new PagedResponse<TDto>
            {
                Data = data,
                Meta = meta
            };
        }

        throw new InvalidOperationException(
            $"Unsupported filter type '{typeof(TFilter).Name}' for pagination.");
    }
}
