/*
 * Narrows any query over entities with creation and update timestamps by the optional date bounds
 * in a filter. It adds one Where for each bound that is set.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Extensions
{
    public static class BaseFilterExtensions
    {
        public static IQueryable<T> ApplyBaseFilter<T>(
            this IQueryable<T> query,
            BaseFilterDTO filter = null!,
            ILogger? logger = null)
            where T : BaseModel
        {
            // Logging happens before the null check, so a call with no filter is logged too.
            logger?.LogInformation("Applying base filter: {@Filter}", filter);

            if (filter == null)
                return query;

            // Each bound is inclusive and independent, so giving only a start leaves the end open.
            // A start later than its end yields no rows.
            if (filter.CreatedFrom.HasValue)
                query = query.Where(x => x.CreatedAt >= filter.CreatedFrom.Value);

            if (filter.CreatedTo.HasValue)
                query = query.Where(x => x.CreatedAt <= filter.CreatedTo.Value);

            if (filter.UpdatedFrom.HasValue)
                query = query.Where(x => x.UpdatedAt >= filter.UpdatedFrom.Value);

            if (filter.UpdatedTo.HasValue)
                query = query.Where(x => x.UpdatedAt <= filter.UpdatedTo.Value);

            return query;
        }

        public static IQueryable<T> ApplyBaseOnlyIdFilter<T>(
            this IQueryable<T> query,
            BaseFilterWithOnlyIdDTO filter = null!,
            int maxTake = 1000)
            where T : BaseModelWithOnlyId
        {
            return query;
        }
    }
}
